using System.IO;
using Xunit;

public class MenuTests
{
	[Fact]
	public void StartReachesTheMainMenu()
	{
		Play p = new Play().Do("wait 2");
		Assert.Equal("GS_MENU/SS_MENU_MAIN", p.State);
		Assert.True(p.IsShown("spMMBG"));
		Assert.True(p.IsShown("GameButtonBG_PopUpBtnPlay"));
		Assert.True(p.IsShown("spMMBtnSettings"));
		Assert.True(p.IsShown("GameButtonBG_btnUnlock"));
		Assert.False(p.IsShown("spMoreGames"));
	}
}
