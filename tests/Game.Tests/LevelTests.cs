/*
 * Drives whole levels through the Play helper. Each test writes level specs into a fresh data
 * folder with TestLevels.Write, goes from the map through the pre-level popup, and then taps
 * fields or buttons while Play.Until runs frames in 0.1 second steps until a state, phase or shown
 * sprite turns up. The assertions read GameController fields by reflection through Play.Get and
 * read the host's sprite listing through Screen and Shown, so every field and sprite name written
 * here must match the game's own. Level is the usual start, F reads one board field, and
 * AssertBoardFull checks the whole 9 by 9 board after a move.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The pre-level popup and a level: swaps, matches, feeding, goals and the level's end.</summary>
public class LevelTests
{
	/// <summary>
	/// Goal XML that gives each of grr0 to grr5 a requirement of thirty; the plus tests use it so
	/// the plus counters have goals to count toward.
	/// </summary>
	const string AllGoals = "<goalreqres grr0=\"30\" grr1=\"30\" grr2=\"30\" grr3=\"30\" grr4=\"30\" grr5=\"30\"/>";

	/// <summary>
	/// The first spec becomes level 1. This goes to the map, opens level 1 and starts it, and
	/// StartLevel returns only once the board is idle, after closing any tutorial page that comes
	/// up.
	/// </summary>
	static Play Level(params TestLevels.Spec[] specs)
	{
		Play p = new Play();
		TestLevels.Write(p.Data, specs);
		return p.ToMap().OpenLevel(1).StartLevel();
	}

	/// <summary>
	/// Reads field (i, j) straight from the controller's BoardFields array. Both indices run from 0
	/// to 8 in these tests.
	/// </summary>
	static Field F(Play p, int i, int j) { return p.Host.GC.BoardFields[i, j]; }

	/// <summary>Every field holds a flower and shows it: the feeding lost nothing.</summary>
	static void AssertBoardFull(Play p)
	{
		// All 81 fields are checked, so a flower lost anywhere during feeding fails the test.
		for (int i = 0; i < 9; i++)
			for (int j = 0; j < 9; j++)
			{
				// A negative Flower marks an empty field, as the -1 checks in the fiver test show.
				Assert.True(F(p, i, j).Flower >= 0, "empty field " + i + "," + j);
				DKSprite s = p.Host.GC.dspFlowers[i, j];
				Assert.True(s.isEnabled(), "hidden flower " + i + "," + j);
				// d2 pads the index, so flower 5 must show the sprite "Flower05".
				Assert.Equal(string.Format("Flower{0:d2}", F(p, i, j).Flower), s.m_SpriteName);
				// The sprite must sit exactly on its field's position, so a flower still falling
				// when the board settles also fails.
				Assert.Equal(p.Host.GC.BoardCor2FlwPos(i, j), s.transform.localPosition);
			}
	}

	[Fact]
	public void PreLevelPopupThenTheLevelOpensWithBoardHandAndGoals()
	{
		// This only opens the popup; the level is started further down by hand so the tutorial
		// page can be checked.
		Play p = new Play().ToMap().OpenLevel(1);
		Assert.True(p.IsShown("spPopUpLevelBar"));
		Assert.Equal("Digit_Level_PopUp_1", p.Shown("Number_Digit").Single(w => w[1].StartsWith("Digit_Level_PopUp_"))[1]);
		Assert.Equal(3, p.Shown("spPopUpStarEmpty").Count);
		Assert.True(p.IsShown("spPopUpReqRes0"));
		// In a fresh data folder the first level shows the tutorial page after Play, which the
		// next two waits step through.
		p.Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.IsShown("spMessageBoard"));
		p.Until(x => x.State == "GS_PLAYING/SS_HTPPOPUP");
		Assert.True(p.IsShown("spHTPImage00_0"));
		// Idle also needs htpchecked, so this returns only after the tutorial has been closed and
		// noted.
		p.Do("tap spPopUpBtnClose").Until(x => x.Idle);
		Assert.Equal(81, p.Shown("spFlowers").Count);
		Assert.True(p.IsShown("spHand"));
		Assert.True(p.IsShown("spReqRes0") && p.IsShown("spReqRes1"));
		// No spec was written here, so the level comes with twenty moves of its own.
		Assert.Equal(20, p.Get<int>("MovesLeft"));
		Assert.Contains("<htp00shown>True</htp00shown>", p.SaveFile);
	}

	[Fact]
	public void SwapPutsTheHandFlowerInAndAThreeMatchClearsScoresAndRefills()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) });
		// These exact hand sprite names depend on the level rows and on the seed Play passes,
		// which defaults to 1.
		Assert.Equal("Flower05", p.Get<DKSprite>("dspHand").m_SpriteName);
		p.Move(4, 4);
		Assert.Equal("Flower02", p.Get<DKSprite>("dspHand").m_SpriteName);
		Assert.True(p.Get<int>("Score") >= 30);
		Assert.True(p.Host.GC.GoalRequiredResources[5] <= 3);
		// One move used: 20 down to 19.
		Assert.Equal(19, p.Get<int>("MovesLeft"));
		AssertBoardFull(p);
	}

	[Fact]
	public void FourInARowPutsPlusesOnTheGoalFlowersAround()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 2, 4, 3, 4, 5), Goals = AllGoals });
		// TapField is used instead of Move so the test can stop in the FEEDING state while the
		// pluses are still on the board.
		p.TapField(4, 4).Until(x => x.State.EndsWith("FEEDING"));
		int pluses = 0;
		for (int i = 0; i < 9; i++)
			for (int j = 0; j < 9; j++)
				if (p.Host.GC.BoardPlusValues[i, j] > 0) pluses++;
		// Any field whose plus value is above zero is counted; at least four are needed.
		Assert.True(pluses >= 4, "pluses " + pluses);
		Assert.Contains(p.Screen(), w => w[0].StartsWith("spPlus") && w[1].StartsWith("Digit_Plus_"));
		p.Until(x => x.Idle);
		Assert.True(p.Get<int>("Score") >= 80);
		AssertBoardFull(p);
	}

	[Fact]
	public void CrossMatchClearsBothLinesAndSendsPlusesAlongThem()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5, 3, 4, 5, 4), Goals = AllGoals });
		// A counter near the top: it falls to 8 as the move starts, and the cross shows at most +9.
		p.Host.GC.BoardPlusValues[4, 0] = 9;
		// The wait is capped at 3 seconds and ends as soon as the game creates the object named
		// for the cross at [4,4].
		p.TapField(4, 4).Until(x => UnityEngine.GameObject.Find("CrossMatch at [4,4]") != null, 3);
		p.Until(x => x.Idle);
		Assert.Equal("Digit_Plus_9", p.Get<DKSprite[,]>("dspPluses")[4, 0].m_SpriteName);
		Assert.True(p.Get<int>("Score") >= 150);
		// Starting from thirty, at most 25 left means the cross counted at least five flowers
		// toward goal 5.
		Assert.True(p.Host.GC.GoalRequiredResources[5] <= 25);
		AssertBoardFull(p);
	}

	[Fact]
	public void FiveInARowZapsEveryFlowerOfThatColour()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 2, 4, 3, 4, 5, 4, 6, 0, 0, 8, 8), Goals = "<goalreqres grr5=\"20\"/>" });
		// The wait stops once the object for the fiver at [4,4] exists; the board is then run
		// until idle.
		p.TapField(4, 4).Until(x => UnityEngine.GameObject.Find("Special Fiver at [4,4]") != null, 3);
		p.Until(x => x.Idle);
		// From twenty down to at most 13 means the zap counted at least seven flowers.
		Assert.True(p.Host.GC.GoalRequiredResources[5] <= 13);
		AssertBoardFull(p);

		// Five in a column across a row of three: the column is matched, the row waits for the zap.
		p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(2, 4, 3, 4, 5, 4, 6, 4, 4, 3, 4, 5), Goals = "<goalreqres grr5=\"20\"/>" });
		// The wait stops as soon as the fiver object exists, before the zap has run, so the
		// following checks see the board in between.
		p.TapField(4, 4).Until(x => UnityEngine.GameObject.Find("Special Fiver at [4,4]") != null, 3);
		// Fields (2,4) and (6,4) are already empty at this point.
		Assert.Equal(-1, F(p, 2, 4).Flower);
		Assert.Equal(-1, F(p, 6, 4).Flower);
		// Field (4,3) still holds flower 5 at this point.
		Assert.Equal(5, F(p, 4, 3).Flower);
		p.Until(x => x.Idle);
		Assert.True(p.Host.GC.GoalRequiredResources[5] <= 13);
		AssertBoardFull(p);
	}

	[Fact]
	public void ACutOffAreaWithoutSpawnersLetsItsFlowersSlideDownAndLosesNone()
	{
		string[] rows = TestLevels.CalmWith(7, 3, 7, 5);
		// Row index 5 is replaced by nine '#' characters, which sets rows 6 to 8 apart from the
		// rows above.
		rows[5] = "#########";
		Play p = Level(new TestLevels.Spec { Rows = rows });
		p.Move(7, 4);
		int flowers = 0;
		// Only rows 6 to 8 are checked: 27 fields.
		for (int i = 6; i < 9; i++)
			for (int j = 0; j < 9; j++)
			{
				DKSprite s = p.Host.GC.dspFlowers[i, j];
				if (F(p, i, j).Flower >= 0)
				{
					flowers++;
					Assert.True(s.isEnabled());
					Assert.Equal(string.Format("Flower{0:d2}", F(p, i, j).Flower), s.m_SpriteName);
					Assert.Equal(p.Host.GC.BoardCor2FlwPos(i, j), s.transform.localPosition);
				}
				else Assert.False(s.isEnabled());
			}
		// 27 fields less the three flowers the match clears gives 24. Since none came back,
		// nothing was spawned into that area.
		Assert.Equal(24, flowers);
		// Rows 7 and 8 being full shows that the flowers above slid down, which leaves the three
		// gaps in row 6.
		for (int j = 0; j < 9; j++) Assert.True(F(p, 8, j).Flower >= 0 && F(p, 7, j).Flower >= 0);
	}

	[Fact]
	public void HintShakesAMoveAndMovesBlinkUnderFive()
	{
		// Four moves is below five, which lets the moves counter blink.
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Moves = 4 });
		p.Until(x => x.Get<DKSprite>("dspMovesBlink").isEnabled(), 3);
		// The hint starts moving the flower at (4,4) within 5 seconds without any tap.
		p.Until(x => x.Host.GC.dspFlowers[4, 4].m_Moving, 5);
		Assert.Equal(new GameController.sCoord(4, 4), p.Get<GameController.sCoord>("scHint"));
	}

	[Fact]
	public void FacesBlinkOnTheBoard()
	{
		Play p = Level(new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) });
		// This passes as soon as any listed sprite name contains "Blink", within 10 seconds.
		p.Until(x => x.Screen().Any(w => w[1].Contains("Blink")), 10);
	}

	[Fact]
	public void InGameSettingsQuitTheLevelToTheMapAndTheTopShowsOnlyWhatEarlierLevelsCollect()
	{
		Play p = new Play();
		TestLevels.Spec calm = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) };
		// Three levels are written. Only level 2 has a grr6 goal, and levels 1 and 3 share the
		// same rows.
		TestLevels.Write(p.Data, calm, new TestLevels.Spec { Goals = "<goalreqres grr6=\"3\"/>" }, calm);
		// The save unlocks up to level 3. It is written before ToMap, while the game is still on
		// its start screen.
		System.IO.File.WriteAllText(System.IO.Path.Combine(p.Data, "gamedata", "save.xml"), "<save><nextlevel>3</nextlevel></save>");
		p.ToMap().OpenLevel(3).StartLevel();
		// Level 3 shows the watering can because level 2, which comes before it, has the grr6
		// goal.
		Assert.True(p.IsShown("spWateringCanCollected"));
		p.Do("tap spMMBtnSettings").PopUpStill();
		Assert.True(p.IsShown("spPopUpBtnMusic") && p.IsShown("spPopUpBtnSound") && p.IsShown("GameButtonBG_PopUpBtnHTP"));
		p.Do("tap GameButtonBG_PopUpBtnQuitLevel").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		Assert.Empty(p.Shown("spFlowers"));
		Assert.True(p.IsShown("spMapBadge001"));
		p.OpenLevel(1).StartLevel();
		// Level 1 has no earlier level, so the watering can stays hidden.
		Assert.False(p.IsShown("spWateringCanCollected"));
	}

	[Fact]
	public void APlusPickedUpInTheHandStaysInItsLevel()
	{
		Play p = new Play();
		TestLevels.Spec calm = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = AllGoals };
		// Levels 1 to 5 are the same; level 6 has only a jelly goal, with a jelly value set at
		// (0,0).
		TestLevels.Write(p.Data, calm, calm, calm, calm, calm, new TestLevels.Spec { Goals = "<goalclearjelly>on</goalclearjelly>" }.Set(0, 0, "jel", "1"));
		System.IO.File.WriteAllText(System.IO.Path.Combine(p.Data, "gamedata", "save.xml"), "<save><nextlevel>6</nextlevel></save>");
		// Taps spPowerUp2 after starting level 5 and waits for the board to settle before the
		// move.
		p.ToMap().OpenLevel(5).StartLevel().Do("tap spPowerUp2").Until(x => x.Idle);
		p.Move(4, 4);
		Assert.True(p.Get<int>("handplus") > 0);
		p.Do("tap spMMBtnSettings").PopUpStill().Do("tap GameButtonBG_PopUpBtnQuitLevel").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		// The next level has no plus goals: no plus comes along in the hand or stays on a field.
		p.OpenLevel(6).StartLevel();
		for (int k = 0; k < 2; k++)
		{
			// From the game's Moves list, this picks the move whose field carries the largest plus
			// value, so any plus that came along would be used.
			GameController.sCoord m = p.Get<List<GameController.sCoord>>("Moves").OrderByDescending(c => p.Host.GC.BoardPlusValues[c.i, c.j]).First();
			p.Move(m.i, m.j);
		}
		// Two moves made: 20 down to 18.
		Assert.Equal(18, p.Get<int>("MovesLeft"));
		Assert.False(p.IsShown("spHandPlus"));
	}

	[Fact]
	public void GoalsMetCompleteTheLevelSaveItAndNextOpensTheFollowingLevel()
	{
		TestLevels.Spec one = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalreqres grr5=\"3\"/>" };
		// The second, empty spec creates level 2 for the Next button to open.
		Play p = Level(one, new TestLevels.Spec());
		p.Move(4, 4).Until(x => x.State.EndsWith("LEVELCOMPLETE") && x.Phase == 12);
		// The bound is 100 for each of the 19 moves left unused after the single move.
		Assert.True(p.Get<int>("Score") >= 19 * 100);
		Assert.True(p.SaveFile.Contains("<nextlevel>2</nextlevel>"), p.SaveFile);
		// The save records three stars for level 1, matching the three full popup stars checked
		// next.
		Assert.Contains("<lst001>3</lst001>", p.SaveFile);
		Assert.Equal(3, p.Shown("spPopUpStar").Count(w => w[1] == "PopUpStar"));
		p.Do("tap GameButtonBG_PopUpBtnNext").Until(x => x.State == "GS_PLAYING/SS_PLAYING_PRELEVELPOPUP" && x.Phase == 2);
		Assert.Equal(2, p.Get<int>("curlevel"));
		Assert.Equal("Digit_Level_PopUp_2", p.Shown("Number_Digit").Single(w => w[1].StartsWith("Digit_Level_PopUp_"))[1]);
	}

	[Fact]
	public void LevelCompleteRetryReplaysAndCloseGoesToTheMapWithTheNextLevelOpen()
	{
		TestLevels.Spec one = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalreqres grr5=\"3\"/>" };
		Play p = Level(one, new TestLevels.Spec());
		p.Move(4, 4).Until(x => x.State.EndsWith("LEVELCOMPLETE") && x.Phase == 12);
		// Retry returns straight to an idle board of the same level, with the moves and score
		// reset.
		p.Do("tap spPopUpBtnArrowRetry").Until(x => x.Idle);
		Assert.Equal(1, p.Get<int>("curlevel"));
		Assert.Equal(20, p.Get<int>("MovesLeft"));
		Assert.Equal(0, p.Get<int>("Score"));
		p.Move(4, 4).Until(x => x.State.EndsWith("LEVELCOMPLETE") && x.Phase == 12);
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		// Closing after the win leaves level 2's badge on and level 1 with three stars on the map.
		Assert.Equal("MapBadgeOn", p.Shown("spMapBadge002").Single()[1]);
		Assert.Equal("MapStars3", p.Shown("spMapStars001").Single()[1]);
	}

	[Fact]
	public void OutOfMovesShowsWhatIsLeftAndRetryOrClose()
	{
		// A single move meets the grr5 goal of three but not the grr0 goal of thirty, so the moves
		// run out with a goal left open.
		TestLevels.Spec one = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Moves = 1, Goals = "<goalreqres grr5=\"3\" grr0=\"30\"/>" };
		Play p = Level(one);
		p.Move(4, 4).Until(x => x.State.EndsWith("NOMOREMOVES") && x.IsShown("GameButtonBG_PopUpBtnRetry")).PopUpStill();
		Assert.True(p.IsShown("spPopUpTextNoMoreMoves"));
		// Exactly one check mark: only the met goal gets one.
		Assert.Single(p.Shown("spCheckMark"));
		Assert.Contains(p.Shown("Number_Digit"), w => w[1].StartsWith("Digit_Needed_"));
		p.Do("tap GameButtonBG_PopUpBtnRetry").Until(x => x.State == "GS_PLAYING/SS_PLAYING_PRELEVELPOPUP" && x.Phase == 2);
		// A second attempt ends the same way, and then closing leads to the map.
		p.StartLevel().Move(4, 4).Until(x => x.IsShown("GameButtonBG_PopUpBtnRetry")).PopUpStill();
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
	}

	[Fact]
	public void AHandWithNoMoveFailsTheLevel()
	{
		// Every row except index 4 is nine '#' characters.
		string[] rows = Enumerable.Repeat("#########", 9).ToArray();
		rows[4] = "###505###";
		// The seed is given explicitly here, so the hand drawn from flowers 1, 2 and 5 is the same
		// on every run.
		Play p = new Play(seed: 1);
		TestLevels.Write(p.Data, new TestLevels.Spec { Rows = rows, Flowers = new[] { 1, 2, 5 }, Goals = "<goalreqres grr5=\"30\"/>" });
		p.ToMap().OpenLevel(1).StartLevel().Move(4, 4);
		p.Until(x => x.State.EndsWith("NOMOREMOVES") && x.IsShown("GameButtonBG_PopUpBtnRetry"));
		// Only one move was spent, so the level ended because the hand had no move left, not
		// because the moves ran out.
		Assert.Equal(19, p.Get<int>("MovesLeft"));
		Assert.True(p.IsShown("spPopUpTextNoMoreMoves"));
	}
}
