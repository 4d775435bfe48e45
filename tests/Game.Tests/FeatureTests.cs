/*
 * These tests write small levels from TestLevels.Spec, start them through the Play driver, and
 * then check board cells, shown sprites, goal counts and the game state string. Level writes the
 * spec as level 1, opens it from the map and returns with the level running. F reads one cell of
 * the running GameController's BoardFields. Most tests use the cells passed to
 * TestLevels.CalmWith, (4,3) to (4,5), set features on or beside them and play Move(4, 4). PlayOn,
 * BugCount and Webs serve tests that need further turns or a tally over the whole 9x9 board.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>Board features and goals: jelly, bugs, greenhouses, cobwebs and the spider, water, rocks and spades.</summary>
public class FeatureTests
{
	/// <summary>
	/// The extra empty Spec becomes level 2. The seed goes to Play, so any randomness in the level
	/// repeats from run to run.
	/// </summary>
	static Play Level(TestLevels.Spec spec, int seed = 1)
	{
		Play p = new Play(seed: seed);
		TestLevels.Write(p.Data, spec, new TestLevels.Spec());
		return p.ToMap().OpenLevel(1).StartLevel();
	}

	static Field F(Play p, int i, int j) { return p.Host.GC.BoardFields[i, j]; }

	/// <summary>Plays random moves from the game's own move list.</summary>
	static void PlayOn(Play p, int moves, System.Func<Play, bool> until)
	{
		// The fixed seed 7 makes the chosen moves repeat on every run.
		System.Random rnd = new System.Random(7);
		// All three conditions are checked before each move, so the loop stops early once the
		// board is not idle or until is true. With moves 1 and an until that is always false, it
		// makes exactly one move if the board is idle.
		for (int k = 0; k < moves && p.Idle && !until(p); k++)
		{
			// The game's own list of legal moves is read by name. An empty list would make list[0]
			// throw, so callers need a board that still has a move.
			List<GameController.sCoord> list = p.Get<List<GameController.sCoord>>("Moves");
			GameController.sCoord m = list[rnd.Next(list.Count)];
			p.Move(m.i, m.j);
		}
	}

	[Fact]
	public void JellyCracksThenClearsAndTheOutOfMovesPopupCountsWhatIsLeft()
	{
		// With one move allowed, the match at (4, 4) uses up the turns, and the out-of-moves popup
		// follows.
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Moves = 1, Goals = "<goalclearjelly>on</goalclearjelly>" };
		spec.Set(4, 3, "jel", "1").Set(4, 4, "jel", "2").Set(4, 5, "jel", "1");
		Play p = Level(spec);
		// Jelly levels 1, 2, 1 are set across the three cells. Each screen row gives an object
		// name first and its sprite name second, which is how the Where and Select here read it.
		Assert.Equal(new[] { "Jelly1", "Jelly2", "Jelly1" }, p.Screen().Where(w => w[0].StartsWith("Jelly")).Select(w => w[1]).ToArray());
		p.Move(4, 4);
		Assert.Equal(1, F(p, 4, 4).Jelly);
		Assert.Equal(0, F(p, 4, 3).Jelly);
		Assert.Equal(0, F(p, 4, 5).Jelly);
		// After one hit the side cells drop from 1 to 0 and the middle cell from 2 to 1, so one
		// Jelly1 sprite is left.
		Assert.Equal(new[] { "Jelly1" }, p.Screen().Where(w => w[0].StartsWith("Jelly")).Select(w => w[1]).ToArray());
		p.Until(x => x.State.EndsWith("NOMOREMOVES") && x.IsShown("GameButtonBG_PopUpBtnRetry"));
		// The popup lists the one jelly that is left, with the needed-count digit 1.
		Assert.Equal("Jelly1", p.Screen().Single(w => w[0] == "spPopUpReqRes0")[1]);
		Assert.Contains(p.Shown("Number_Digit"), w => w[1] == "Digit_Needed_1");
	}

	[Fact]
	public void ClearingTheLastJellyCompletesTheLevel()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalclearjelly>on</goalclearjelly>" };
		// All three cells start at level 1, so one match removes every jelly and completes the
		// goal.
		spec.Set(4, 3, "jel", "1").Set(4, 4, "jel", "1").Set(4, 5, "jel", "1");
		Play p = Level(spec).Move(4, 4);
		Assert.EndsWith("LEVELCOMPLETE", p.State);
	}

	[Fact]
	public void BugsFlyInAHitBugFliesOutACaptainTakesTwoHitsAndAQueenIsStunned()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalremovebugs>on</goalremovebugs>" };
		// Bug levels are 1 at (4,3), 3 at (4,4) and 2 at (4,5), plus a level-1 bug at (8,8) away
		// from the match.
		spec.Set(4, 3, "bug", "1").Set(4, 4, "bug", "3").Set(4, 5, "bug", "2").Set(8, 8, "bug", "1");
		// This test does not use Level. It starts the level with a tap on Play so it can wait for
		// the bugs album to show moving sprites before it closes the how-to-play popup.
		Play p = new Play();
		TestLevels.Write(p.Data, spec);
		p.ToMap().OpenLevel(1).Do("tap GameButtonBG_PopUpBtnPlay");
		p.Until(x => x.Get<Album>("alBugs").HasMovingSprites(), 10);
		p.Until(x => x.State == "GS_PLAYING/SS_HTPPOPUP").Do("tap spPopUpBtnClose").Until(x => x.Idle);
		Assert.Equal("Bug2", p.Host.GC.dspBugs[4, 5].m_SpriteName);
		p.Move(4, 4);
		Assert.Equal(0, F(p, 4, 3).Bug);
		// The level-2 bug drops to 1 after one hit, while the level-1 bug at (4,3) is removed.
		Assert.Equal(1, F(p, 4, 5).Bug);
		Assert.Equal("Bug1", p.Host.GC.dspBugs[4, 5].m_SpriteName);
		// The level-3 bug at (4,4) becomes 4 after the hit. Its first child sprite is checked only
		// for the Dizziness prefix, so any frame suffix passes.
		Assert.Equal(4, F(p, 4, 4).Bug);
		Assert.Equal("Dizziness", p.Host.GC.dspBugs[4, 4].transform.GetChild(0).gameObject.GetComponent<DKSprite>().m_SpriteName.Substring(0, 9));
		Assert.True(p.Get<int>("Score") >= 100 + 200);
	}

	[Fact]
	public void AQueenGivesBirthEveryOtherTurnWhileOtherBugsRemain()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Moves = 30, Goals = "<goalremovebugs>on</goalremovebugs>" };
		// Queens sit at (0,0) and (0,8) and a level-1 bug at (1,0). Seed 4 fixes where the newborn
		// lands, here (0,1).
		spec.Set(0, 0, "bug", "3").Set(1, 0, "bug", "1").Set(0, 8, "bug", "3");
		Play p = Level(spec, seed: 4).Move(4, 4);
		Assert.Equal(1, F(p, 0, 1).Bug);
		int born = BugCount(p);
		Assert.Equal(5, born);
		// Each PlayOn call makes one random move. The count stays the same after the next turn and
		// grows by one after the one after that.
		PlayOn(p, 1, x => false);
		Assert.Equal(born, BugCount(p));
		PlayOn(p, 1, x => false);
		Assert.Equal(born + 1, BugCount(p));
		Assert.Equal(3, F(p, 0, 0).Bug);
	}

	static int BugCount(Play p)
	{
		int n = 0;
		for (int i = 0; i < 9; i++) for (int j = 0; j < 9; j++) if (F(p, i, j).Bug > 0) n++;
		return n;
	}

	[Fact]
	public void AQueenLeftAloneFliesOffAndTheBugGoalCompletes()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalremovebugs>on</goalremovebugs>" };
		// Once the match removes the bug at (4,3), the queen at (0,0) is the only bug left. It
		// leaves its cell, and the remove-bugs goal is complete.
		spec.Set(4, 3, "bug", "1").Set(0, 0, "bug", "3");
		Play p = Level(spec).Move(4, 4);
		Assert.Equal(0, F(p, 0, 0).Bug);
		Assert.EndsWith("LEVELCOMPLETE", p.State);
	}

	[Fact]
	public void TheFirstHitBreaksAGreenhouseAndItsFlowerStays()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) };
		spec.Set(4, 3, "ghs", "True");
		Play p = Level(spec);
		Assert.True(p.IsShown("spGreenhouse"));
		// The state is checked while the board is still FEEDING. By then the greenhouse flag is
		// cleared but the cell keeps flower 5; the sprite disappears only once the board is idle.
		p.TapField(4, 4).Until(x => x.State.EndsWith("FEEDING"));
		Assert.False(F(p, 4, 3).Greenhouse);
		Assert.Equal(5, F(p, 4, 3).Flower);
		p.Until(x => x.Idle);
		Assert.False(p.IsShown("spGreenhouse"));
		Assert.True(p.Get<int>("Score") >= 50);
	}

	[Fact]
	public void AMatchBesideACobwebRemovesItTheSpiderFliesOffAndTheFieldIsFedAgain()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) };
		// A flower value of -1 leaves the cobweb cell without a flower. After the match the cell
		// holds a flower value of 0 or more again, and a spider row of -1 means no spider is
		// placed.
		spec.Set(3, 4, "web", "True").Set(3, 4, "fl", "-1");
		Play p = Level(spec);
		Assert.True(F(p, 3, 4).Cobweb);
		Assert.Equal(-1, F(p, 3, 4).Flower);
		Assert.True(p.IsShown("spSpiderWalk00"));
		p.Move(4, 4);
		Assert.False(F(p, 3, 4).Cobweb);
		Assert.True(F(p, 3, 4).Flower >= 0);
		Assert.Equal(-1, p.Get<GameController.sCoord>("scSpider").i);
		Assert.False(p.IsShown("spSpiderWalk00"));
	}

	[Fact]
	public void TheSpiderWalksToItsWebAndSpinsANewOneOnAnEmptiedField()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5) };
		// Webs are set in two corners, away from the match. One move adds exactly one web, and the
		// spider's cell is among the webbed cells.
		spec.Set(8, 0, "web", "True").Set(8, 0, "fl", "-1").Set(8, 8, "web", "True").Set(8, 8, "fl", "-1");
		Play p = Level(spec);
		int webs = Webs(p);
		p.Move(4, 4);
		Assert.Equal(webs + 1, Webs(p));
		GameController.sCoord spider = p.Get<GameController.sCoord>("scSpider");
		Assert.True(F(p, spider.i, spider.j).Cobweb);
	}

	/// <summary>
	/// Scans all 81 cells. BugCount above works the same way for bugs.
	/// </summary>
	static int Webs(Play p)
	{
		int n = 0;
		for (int i = 0; i < 9; i++) for (int j = 0; j < 9; j++) if (F(p, i, j).Cobweb) n++;
		return n;
	}

	[Fact]
	public void MatchedDropsGatherIntoAFullCanAndMatchedCansFlyToTheGoal()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.Calm(), Flowers = new[] { 0, 1, 2, 3, 4, 6 }, Goals = "<goalreqres grr6=\"3\"/>" };
		// Row 4 is rebuilt with a '6' in columns 3 and 5, keeping column 4. The next two lines put
		// a '7' in column 4 of rows 3 and 5, so (4, 4) has the same code on both sides.
		spec.Rows[4] = spec.Rows[4].Substring(0, 3) + "6" + spec.Rows[4][4] + "6" + spec.Rows[4].Substring(6);
		spec.Rows[3] = spec.Rows[3].Substring(0, 4) + "7" + spec.Rows[3].Substring(5);
		spec.Rows[5] = spec.Rows[5].Substring(0, 4) + "7" + spec.Rows[5].Substring(5);
		Play p = Level(spec);
		Assert.Equal("Flower06", p.Get<DKSprite>("dspHand").m_SpriteName);
		// Waits at most 3 for three moving waters. All of them must head to (4, 4), and that cell
		// must then hold flower 7.
		p.TapField(4, 4).Until(x => x.Host.GC.MovingWaters.Count == 3, 3);
		Assert.All(p.Host.GC.MovingWaters, w => Assert.Equal(new GameController.sCoord(4, 4), w.scdst));
		p.Until(x => x.Host.GC.MovingWaters.Count == 0 && x.Host.GC.BoardFields[4, 4].Flower == 7, 5);
		DKSprite can = p.Get<DKSprite[,]>("dspFlowers")[4, 4];
		Assert.True(can.isEnabled() && can.m_SpriteName == "Flower07");
		p.Until(x => x.Idle);
		// The kind-6 goal drops from 3 to 2, and no Flower07 sprite is left on the board.
		Assert.Equal(2, p.Host.GC.GoalRequiredResources[6]);
		Assert.Equal(0, p.Screen().Count(w => w[0].StartsWith("spFlowers") && w[1] == "Flower07"));
	}

	[Fact]
	public void RocksAndSpadesWearDownBesideMatchesAndTheLastStageFliesToItsGoal()
	{
		TestLevels.Spec spec = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalreqres grr8=\"1\" grr12=\"1\" grr0=\"30\"/>" };
		// Row 3 gets 'a' in column 3 and 'e' in column 5, and row 5 gets '8' in column 4, all
		// beside (4, 4).
		spec.Rows[3] = spec.Rows[3].Substring(0, 3) + "a" + spec.Rows[3][4] + "e" + spec.Rows[3].Substring(6);
		spec.Rows[5] = spec.Rows[5].Substring(0, 4) + "8" + spec.Rows[5].Substring(5);
		Play p = Level(spec).Move(4, 4);
		// The '8' cell at (5,4) reads 9 after one match. Keys 8 and 12 are gone from the goal
		// table, and (3,3) and (3,5) hold ordinary flowers 0 to 5.
		Assert.Equal(9, F(p, 5, 4).Flower);
		Assert.False(p.Host.GC.GoalRequiredResources.ContainsKey(8));
		Assert.False(p.Host.GC.GoalRequiredResources.ContainsKey(12));
		Assert.True(p.IsShown("spRocksCollected") && p.IsShown("spSpadeCollected"));
		Assert.True(F(p, 3, 3).Flower >= 0 && F(p, 3, 3).Flower < 6);
		Assert.True(F(p, 3, 5).Flower >= 0 && F(p, 3, 5).Flower < 6);
	}
}
