/*
 * The tests drive the unlock screen through the menu button or a locked map badge, and set the
 * store's readiness and payment state with the Billing.Store test switches. Every test that
 * changes a switch restores it in finally, so later tests start from a ready, unpaid store. Other
 * tests check that a purchase unlocks levels and survives a restart, and that with no ad cached a
 * failed level moves on to Retry without an interstitial.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The unlock screen against the store stand-in (unpaid unless a test says otherwise), locked levels and ads.</summary>
public class UnlockTests
{
	static Play UnlockScreen(Play p)
	{
		// Waits 2 before tapping so the menu's unlock button is on screen.
		p.Do("wait 2", "tap GameButtonBG_btnUnlock").Until(x => x.State.StartsWith("GS_UNLOCK"));
		return p;
	}

	[Fact]
	public void UnlockNowAndAlreadyPaidFailWithTheStoreUnpaidAndCloseReturnsToTheMenu()
	{
		Play p = UnlockScreen(new Play());
		Assert.True(p.IsShown("spUnlockBG") && p.IsShown("spPopUpBtnClose"));
		Assert.True(p.IsShown("GameButtonBG_UnlockBtnNow") && p.IsShown("GameButtonBG_UnlockBtnAlreadyPaid"));
		p.Do("tap GameButtonBG_UnlockBtnNow");
		Assert.True(p.IsShown("spUnlockProcessing"));
		p.Do("wait 0.5");
		Assert.False(p.IsShown("spUnlockProcessing"));
		Assert.True(p.IsShown("spUnlockFailedPurchase"));
		// A tap anywhere on the screen dismisses the failure message before the next button is
		// tried.
		p.Do("tap 384 512");
		Assert.False(p.IsShown("spUnlockFailedPurchase"));
		p.Do("tap GameButtonBG_UnlockBtnAlreadyPaid", "wait 0.5");
		Assert.True(p.IsShown("spUnlockFailedRestore"));
		p.Do("tap 384 512", "tap spPopUpBtnClose").Until(x => x.State == "GS_MENU/SS_MENU_MAIN" && x.Phase == 2);
		Assert.False(p.Get<bool>("unlocked"));
		Assert.True(p.IsShown("GameButtonBG_btnUnlock"));
	}

	[Fact]
	public void AStoreThatIsNotReadyGivesTheConnectMessage()
	{
		// With the store not ready, Now gives the connect message at once, with no processing
		// step.
		Billing.Store.SetReadyForTest(false);
		try
		{
			Play p = UnlockScreen(new Play()).Do("tap GameButtonBG_UnlockBtnNow");
			Assert.True(p.IsShown("spUnlockFailedConnect"));
			Assert.False(p.IsShown("spUnlockProcessing"));
		}
		finally
		{
			Billing.Store.SetReadyForTest(true);
		}
	}

	[Fact]
	public void ALockedLevelOpensTheUnlockScreenWhoseCloseReturnsToTheMap()
	{
		Play p = new Play();
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(p.Data, "gamedata")).FullName, "save.xml"), "<save><nextlevel>7</nextlevel><nextgarden>1</nextgarden></save>");
		p.ToMap();
		// With nextlevel 7 and no purchase, badge 007 is locked.
		Assert.Equal("MapBadgeLock", p.Screen().Single(w => w[0] == "spMapBadge007")[1]);
		p.Do("tap spMapBadge007").Until(x => x.State.StartsWith("GS_UNLOCK"));
		Assert.True(p.IsShown("spUnlockBG"));
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		Assert.Equal("MapBadgeLock", p.Screen().Single(w => w[0] == "spMapBadge007")[1]);
	}

	[Fact]
	public void WhenTheStoreReportsThePurchaseTheLockedLevelsOpenAndStayOpenAfterARestart()
	{
		Play p = new Play();
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(p.Data, "gamedata")).FullName, "save.xml"), "<save><nextlevel>7</nextlevel><nextgarden>1</nextgarden></save>");
		UnlockScreen(p);
		// Payment is switched on only after the screen is open, so Now is what reports the
		// purchase.
		Billing.Store.SetPaidForTest(true);
		try
		{
			p.Do("tap GameButtonBG_UnlockBtnNow", "wait 0.5").Until(x => x.State == "GS_MENU/SS_MENU_MAIN" && x.Phase == 2);
			Assert.True(p.Get<bool>("unlocked"));
			Assert.False(p.IsShown("GameButtonBG_btnUnlock"));
			p.Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
			Assert.Equal("MapBadgeOn", p.Screen().Single(w => w[0] == "spMapBadge007")[1]);
			// Level 7 opens, and the next level stays off until it is reached.
			Assert.Equal("MapBadgeOff", p.Screen().Single(w => w[0] == "spMapBadge008")[1]);
			p.OpenLevel(7).StartLevel();
			Assert.Equal(7, p.Get<int>("curlevel"));

			// The next start finds the purchase on the store's record.
			Play again = new Play(p.Data).Do("wait 2");
			Assert.False(again.IsShown("GameButtonBG_btnUnlock"));
			Assert.Equal("MapBadgeOff", again.ToMap().Screen().Single(w => w[0] == "spMapBadge008")[1]);
		}
		finally
		{
			Billing.Store.SetPaidForTest(false);
		}
	}

	[Fact]
	public void WithNoAdCachedTheGameGoesOnAndMoreGamesStaysHidden()
	{
		Play p = new Play().Do("wait 2");
		Assert.False(p.IsShown("spMoreGames"));
		Assert.False(ChartboostSDK.Chartboost.hasInterstitial(ChartboostSDK.CBLocation.GameOver));
		// One move against the default goal of six flower-5s; the single move at (4, 4) ends the
		// level with the Retry popup.
		TestLevels.Write(p.Data, new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Moves = 1 });
		Play q = new Play(p.Data).ToMap().OpenLevel(1).StartLevel().Move(4, 4);
		q.Until(x => x.IsShown("GameButtonBG_PopUpBtnRetry")).PopUpStill().Do("tap GameButtonBG_PopUpBtnRetry");
		// Retry reaches the pre-level popup within 3, and no interstitial is showing.
		q.Until(x => x.State == "GS_PLAYING/SS_PLAYING_PRELEVELPOPUP", 3);
		Assert.False(ChartboostSDK.Chartboost.isShowing);
	}
}
