/*
 * Checks the main menu reached after start-up and its settings popup: the music and sound toggles
 * with their save-file entries, the fourteen-page How to Play popup with its arrows, and exiting
 * the game. Menu waits two seconds after start-up, and Settings opens the popup on top of it.
 */
using System.Linq;
using Xunit;

/// <summary>The start, the main menu and its settings popup.</summary>
public class MenuTests
{
	/// <summary>
	/// Passing an existing data folder starts a new game on the same save, as the restart test
	/// does.
	/// </summary>
	static Play Menu(string data = null) { return new Play(data).Do("wait 2"); }

	static Play Settings(string data = null) { return Menu(data).Do("tap spMMBtnSettings", "wait 1"); }

	[Fact]
	public void StartReachesTheMainMenu()
	{
		Play p = Menu();
		Assert.Equal("GS_MENU/SS_MENU_MAIN", p.State);
		Assert.True(p.IsShown("spMMBG"));
		Assert.True(p.IsShown("GameButtonBG_PopUpBtnPlay"));
		Assert.True(p.IsShown("spMMBtnSettings"));
		Assert.True(p.IsShown("GameButtonBG_btnUnlock"));
		Assert.False(p.IsShown("spMoreGames"));
	}

	[Fact]
	public void SettingsOpenByButtonAndByEscapeAndCloseBackToTheMenu()
	{
		Play p = Settings();
		Assert.True(p.IsShown("spPopUpBG"));
		Assert.True(p.IsShown("spPopUpBtnMusic"));
		Assert.False(p.IsShown("GameButtonBG_PopUpBtnPlay"));
		p.Do("tap spPopUpBtnClose", "wait 1");
		Assert.False(p.IsShown("spPopUpBG"));
		Assert.True(p.IsShown("GameButtonBG_PopUpBtnPlay"));
		Assert.True(p.IsShown("GameButtonBG_btnUnlock"));

		p.Do("key escape", "wait 1");
		Assert.True(p.IsShown("spPopUpBtnSound"));
	}

	[Fact]
	public void MusicAndSoundTogglesAreSavedAndComeBackAfterARestart()
	{
		Play p = Settings();
		Assert.False(p.IsShown("spPopUpSoundMusicOff"));
		// Music and sound are both switched off, with a short wait after each tap.
		p.Do("tap spPopUpBtnMusic", "wait 0.2", "tap spPopUpBtnSound", "wait 0.2");
		Assert.Equal(2, p.Shown("spPopUpSoundMusicOff").Count);
		// Both toggles set their volume field on the controller to zero.
		Assert.Equal(0f, p.Host.GC.musvol);
		Assert.Equal(0f, p.Host.GC.sfxvol);
		Assert.Contains("<musicon>False</musicon>", p.SaveFile);
		Assert.Contains("<sfxon>False</sfxon>", p.SaveFile);

		// A new game on the same folder must load both toggles from the save.
		Play again = Settings(p.Data);
		Assert.Equal(2, again.Shown("spPopUpSoundMusicOff").Count);
		Assert.Equal(0f, again.Host.GC.sfxvol);
		again.Do("tap spPopUpBtnMusic", "wait 0.2");
		Assert.Single(again.Shown("spPopUpSoundMusicOff"));
		Assert.True(again.Host.GC.musvol > 0f);
		Assert.Contains("<musicon>True</musicon>", again.SaveFile);
	}

	[Fact]
	public void HowToPlayShowsFourteenPagesWithArrowsAndClosesBackToTheMenu()
	{
		Play p = Settings().Do("tap GameButtonBG_PopUpBtnHTP", "wait 1.5");
		Assert.Equal("GS_PLAYING/SS_HTPPOPUP", p.State);
		// On the first page the left arrow shows its ghost sprite.
		Assert.Equal("HTPArrowLeftGhost", p.Shown("spHTPArrowLeft").Single()[1]);
		Assert.True(p.IsShown("spHTPImage00_0"));
		// Pages 1 to 13 follow page 0, fourteen pages in all.
		for (int page = 1; page < 14; page++)
		{
			p.Do("tap spHTPArrowRight", "wait 0.2");
			Assert.True(p.IsShown(string.Format("spHTPImage{0:d2}_0", page)), "page " + page);
			Assert.True(page != 1 || p.IsShown("spText_A_match_raises_the_plus_of_the"));
			Assert.Equal("HTPArrowLeft", p.Shown("spHTPArrowLeft").Single()[1]);
		}
		Assert.Equal("HTPArrowRightGhost", p.Shown("spHTPArrowRight").Single()[1]);
		// On the last page the right arrow does nothing: page 13 stays.
		p.Do("tap spHTPArrowRight", "wait 0.2");
		Assert.True(p.IsShown("spHTPImage13_0"));
		p.Do("tap spHTPArrowLeft", "wait 0.2");
		Assert.True(p.IsShown("spHTPImage12_0"));

		p.Do("tap spPopUpBtnClose", "wait 1.5");
		Assert.Equal("GS_MENU/SS_MENU_MAIN", p.State);
		Assert.True(p.IsShown("GameButtonBG_PopUpBtnPlay"));
		Assert.True(p.IsShown("GameButtonBG_btnUnlock"));
		// After closing, none of the How to Play arrows is shown.
		Assert.False(p.IsShown("spHTPArrowLeft"));
		p.Do("tap spMMBtnSettings", "wait 1");
		Assert.True(p.IsShown("spPopUpBtnMusic"));
	}

	[Fact]
	public void ExitGameEndsTheProgram()
	{
		Play p = Settings().Do("tap GameButtonBG_PopUpBtnExitGame");
		// HasQuit on the host shows the quit request reached it.
		Assert.True(p.Host.HasQuit);
	}
}
