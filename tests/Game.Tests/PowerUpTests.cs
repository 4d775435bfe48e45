/*
 * Each test writes levels and a save.xml into the data folder of a Play harness, opens a level,
 * enters a power-up by tapping its icon and then checks the target, the markers and what the
 * power-up does to fields, score, goals, bugs or the spider. Level, Enter and DoIt have to run in
 * that order: build and start the level, wait until the power-up mode is ready, then confirm and
 * wait for the board to settle. Most tests read game state through Get with a field name, or
 * through the board arrays on Host.GC.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The five power-ups below the board.</summary>
public class PowerUpTests
{
	/// <summary>Level 6 of six written levels, with every power-up open; its tutorial pages are closed.</summary>
	static Play Level(TestLevels.Spec spec)
	{
		Play p = new Play();
		// The five empty Specs fill levels 1 to 5, so the given spec becomes level 6, the level
		// save.xml names as next. Write also creates the gamedata folder that the next line writes
		// into.
		TestLevels.Write(p.Data, new TestLevels.Spec(), new TestLevels.Spec(), new TestLevels.Spec(), new TestLevels.Spec(), new TestLevels.Spec(), spec);
		File.WriteAllText(Path.Combine(p.Data, "gamedata", "save.xml"), "<save><nextlevel>6</nextlevel></save>");
		return p.ToMap().OpenLevel(6).StartLevel();
	}

	/// <summary>
	/// Reads the field at row i, column j of the live board.
	/// </summary>
	static Field F(Play p, int i, int j) { return p.Host.GC.BoardFields[i, j]; }

	static GameController.sCoord Target(Play p) { return p.Get<GameController.sCoord>("scPowerUpTarget"); }

	static Play Enter(Play p, int powerup)
	{
		// Waits until the state name ends in POWERUP and the phase is 1, so a tap or drag that
		// follows lands in a fully set-up power-up mode.
		p.Do("tap spPowerUp" + powerup).Until(x => x.State.EndsWith("POWERUP") && x.Phase == 1);
		return p;
	}

	static Play DoIt(Play p)
	{
		p.Do("tap GameButtonBG_PowerUpBtnDoIt");
		// The wait also ends on a level-complete state, so a power-up that finishes the level does
		// not leave Until waiting for idle.
		return p.Until(x => x.Idle || x.State.EndsWith("LEVELCOMPLETE"));
	}

	[Fact]
	public void PowerUpModeShowsTargetDescriptionMovesTheTargetAndDontLeaves()
	{
		// Cells (4, 3) and (4, 5) are set to flower 5 on either side of (4, 4), which is the
		// bomb's starting target and the field the test moves on.
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) });
		Assert.Equal(5, p.Shown("spPowerUpBG").Count);
		Enter(p, 0);
		// Entering the mode leaves only the chosen icon's background; the other four reappear
		// after Dont.
		Assert.Single(p.Shown("spPowerUpBG"));
		Assert.False(p.IsShown("spHand"));
		Assert.Contains(p.Screen(), w => w[0] == "GameButtonBG_PowerUpBtnDoIt");
		Assert.Contains(p.Screen(), w => w[0] == "GameButtonBG_PowerUpBtnDont");
		Assert.Equal(new GameController.sCoord(4, 4), Target(p));
		Assert.True(p.IsShown("spPowerUpFieldMarker") && p.IsShown("spPowerUpPointer"));

		// Tapping the active icon a second time opens its description; a further tap closes it
		// again.
		p.Do("tap spPowerUp0", "wait 0.5");
		Assert.True(p.IsShown("spPopUpSmallFrame") && p.IsShown("spPowerUpTitle0"));
		Assert.Contains(p.Shown("spText_"), w => w[0].StartsWith("spText_Destroys_one_flower."));
		p.Do("tap spPowerUp0", "wait 0.5");
		Assert.False(p.IsShown("spPopUpSmallFrame"));

		p.TapField(2, 2);
		Assert.Equal(new GameController.sCoord(2, 2), Target(p));
		// A board cell's screen point is the board anchor's position plus the cell offset,
		// converted by ToScreen.
		UnityEngine.Vector3 a = GameHost.ToScreen(p.Host.GC.AnchorBoard.transform.position + p.Host.GC.BoardCor2FlwPos(2, 2));
		UnityEngine.Vector3 b = GameHost.ToScreen(p.Host.GC.AnchorBoard.transform.position + p.Host.GC.BoardCor2FlwPos(2, 6));
		// A drag starting on the target and released over (2, 6) moves the target to where the
		// drag ends.
		p.Do(string.Format("down {0} {1}", a.x, a.y), string.Format("move {0} {1}", b.x, b.y), "up");
		Assert.Equal(new GameController.sCoord(2, 6), Target(p));

		p.Do("tap GameButtonBG_PowerUpBtnDont").Until(x => x.Idle);
		Assert.Equal(5, p.Shown("spPowerUpBG").Count);
		Assert.True(p.IsShown("spHand"));
		Assert.False(p.IsShown("spPowerUpPointer"));
		p.Move(4, 4);
		// 19 is the default 20 moves minus the single move, so leaving with Dont used no move.
		Assert.Equal(19, p.Get<int>("MovesLeft"));
	}

	[Fact]
	public void TheBombDestroysItsTargetAndTheIconsFadeOutForTheLevel()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) });
		Enter(p, 0).TapField(0, 0);
		DoIt(p);
		// One destroyed field gives 10 points, while MovesLeft stays at 20.
		Assert.Equal(10, p.Get<int>("Score"));
		Assert.Empty(p.Shown("spPowerUp0"));
		Assert.Empty(p.Shown("spPowerUp3"));
		Assert.Equal(20, p.Get<int>("MovesLeft"));
		Assert.True(F(p, 0, 0).Flower >= 0);
	}

	[Fact]
	public void TheBombTurnsADropIntoAFullCan()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Flowers = new[] { 0, 1, 2, 3, 4, 5, 6 } };
		// Replaces the first two characters of row 0, putting flower 6 at (0, 0) and flower 7 at
		// (0, 1). Flower 6 is allowed by the spec's Flowers list.
		spec.Rows[0] = "67" + spec.Rows[0].Substring(2);
		Play p = Level(spec);
		// A drag does not take the target onto a full can, which a tap cannot choose either.
		UnityEngine.Vector3 a = GameHost.ToScreen(p.Host.GC.AnchorBoard.transform.position + p.Host.GC.BoardCor2FlwPos(0, 0));
		UnityEngine.Vector3 b = GameHost.ToScreen(p.Host.GC.AnchorBoard.transform.position + p.Host.GC.BoardCor2FlwPos(0, 1));
		Enter(p, 0).Do(string.Format("down {0} {1}", a.x, a.y), string.Format("move {0} {1}", b.x, b.y), "up");
		Assert.Equal(new GameController.sCoord(0, 0), Target(p));
		DoIt(p);
		Assert.Equal(7, F(p, 0, 0).Flower);
	}

	[Fact]
	public void TheShearsTurnOnASecondTapAndCutTheirLine()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) });
		Enter(p, 1);
		// The shears mark a whole line of nine fields.
		Assert.Equal(9, p.Shown("spPowerUpFieldMarker").Count);
		Assert.True(p.Get<bool>("shearshorizontal"));
		p.TapField(4, 4);
		Assert.False(p.Get<bool>("shearshorizontal"));
		p.TapField(4, 4);
		Assert.True(p.Get<bool>("shearshorizontal"));
		// Waits up to 3 for the shears object named after the target to appear, before waiting for
		// idle.
		p.Do("tap GameButtonBG_PowerUpBtnDoIt").Until(x => UnityEngine.GameObject.Find("Special Shears at [4,4]") != null, 3);
		p.Until(x => x.Idle);
		Assert.Contains("curcor", p.Host.GC.guiText.text);
		// Nine cut fields at 10 points each give the 90-point floor.
		Assert.True(p.Get<int>("Score") >= 9 * 10);
	}

	[Fact]
	public void PlusOneSendsAPlusToEveryGoalFlower()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalreqres grr0=\"30\"/>" });
		int zeros = 0;
		for (int i = 0; i < 9; i++) for (int j = 0; j < 9; j++) if (F(p, i, j).Flower == 0) zeros++;
		// Plus-one is applied straight from its icon, with no target and no DoIt.
		p.Do("tap spPowerUp2").Until(x => x.Idle);
		int plussed = 0;
		for (int i = 0; i < 9; i++) for (int j = 0; j < 9; j++) if (F(p, i, j).Flower == 0 && p.Host.GC.BoardPlusValues[i, j] == 1) plussed++;
		Assert.Equal(zeros, plussed);
		Assert.Equal(zeros, p.Shown("spPlus").Count(w => w[1] == "Digit_Plus_1"));
	}

	[Fact]
	public void TheBasketCollectsEveryFlowerOfTheTargetColour()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalreqres grr2=\"30\"/>" });
		int twos = 0;
		for (int i = 0; i < 9; i++) for (int j = 0; j < 9; j++) if (F(p, i, j).Flower == 2) twos++;
		Enter(p, 3).TapField(1, 0);
		// On the calm board (1, 0) holds (2·1 + 0) mod 5 = 2, the goal colour.
		Assert.Equal(2, F(p, 1, 0).Flower);
		DoIt(p);
		Assert.Equal(30 - twos, p.Host.GC.GoalRequiredResources[2]);
	}

	[Fact]
	public void TheSwatterStartsOnTheMostCentralBugOrTheSpiderOnlyTakesThoseAndSplatsThem()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalremovebugs>on</goalremovebugs>" };
		spec.Set(1, 1, "bug", "1").Set(3, 4, "bug", "1");
		Play p = Level(spec);
		Enter(p, 4);
		// (3, 4) is one row from the centre (4, 4), and (1, 1) is three rows and three columns
		// away.
		Assert.Equal(new GameController.sCoord(3, 4), Target(p));
		// Tapping a field without a bug leaves the target where it was.
		p.TapField(4, 4);
		Assert.Equal(new GameController.sCoord(3, 4), Target(p));
		p.TapField(1, 1);
		Assert.Equal(new GameController.sCoord(1, 1), Target(p));
		p.Do("tap GameButtonBG_PowerUpBtnDoIt").UntilShown("spBugSplat", 3);
		p.Until(x => x.Idle);
		Assert.Equal(0, F(p, 1, 1).Bug);
		Assert.Equal(1, F(p, 3, 4).Bug);

		// The bundled level 6, the first with the swatter open, has cobwebs and the spider.
		p = new Play();
		Directory.CreateDirectory(Path.Combine(p.Data, "gamedata"));
		// The gamedata folder has to be created here because no TestLevels.Write runs. htp09shown
		// keeps level 6's power-up page from opening.
		File.WriteAllText(Path.Combine(p.Data, "gamedata", "save.xml"), "<save><nextlevel>6</nextlevel><htp09shown>True</htp09shown></save>");
		p.ToMap().OpenLevel(6).StartLevel();
		GameController.sCoord spider = p.Get<GameController.sCoord>("scSpider");
		Assert.True(F(p, spider.i, spider.j).Cobweb);
		Assert.Equal(spider, Target(Enter(p, 4)));
		DoIt(p);
		// Row −1 in scSpider means the spider is gone.
		Assert.Equal(-1, p.Get<GameController.sCoord>("scSpider").i);
		Assert.False(p.IsShown("spSpiderWalk00"));
	}

	[Fact]
	public void TheFirstLevelWithAnOpenPowerUpExplainsThemOnce()
	{
		Play p = new Play();
		TestLevels.Write(p.Data, new TestLevels.Spec(), new TestLevels.Spec());
		File.WriteAllText(Path.Combine(p.Data, "gamedata", "save.xml"), "<save><nextlevel>2</nextlevel><htp00shown>True</htp00shown></save>");
		p.ToMap().OpenLevel(1).Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.Idle);
		// Level 1 here shows its power-ups padlocked; level 2 is the first to open one.
		Assert.True(p.IsShown("spPowerUpPadlock"));
		p.Do("tap spMMBtnSettings").PopUpStill().Do("tap GameButtonBG_PopUpBtnQuitLevel").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		p.OpenLevel(2).Do("tap GameButtonBG_PopUpBtnPlay").UntilState("GS_PLAYING/SS_HTPPOPUP");
		Assert.True(p.IsShown("spHTPImage09_0"));
		// The page is marked as shown as soon as it appears, before it is closed.
		Assert.Contains("<htp09shown>True</htp09shown>", p.SaveFile);
		p.Do("tap spPopUpBtnClose").Until(x => x.Idle);
		p.Do("tap spMMBtnSettings").PopUpStill().Do("tap GameButtonBG_PopUpBtnQuitLevel").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		// The second start of level 2 waits only for idle, with the page already recorded in the
		// save.
		p.OpenLevel(2).Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.Idle);
	}
}
