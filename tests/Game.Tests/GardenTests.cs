/*
 * These tests play garden rounds through the Play host. They write gardens.xml and save.xml into
 * the data folder, open a garden from its map badge and tap screen points computed from board
 * cells. WriteGardens builds two 6x6 gardens from one plan string, and Garden brings a garden to
 * its playing phase. Tool pages the toolbar until the wanted tool can be tapped, and LayPlan
 * builds the default Plan with these helpers, which the win tests depend on. Checks read game
 * fields by name through Get and the saved progress through SaveFile.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>Garden rounds between stages.</summary>
public class GardenTests
{
	/// <summary>
	/// Rows are split on '|'. Row 1 has flower 0 at column 2 and row 2 has path in columns 0 to 3,
	/// which is why the plan shows four path fields and one flower.
	/// </summary>
	const string Plan = "......|..0...|####..|......|......|......";

	/// <summary>A user copy of gardens.xml: garden 1 with this plan ('#' path, digit flower).</summary>
	static void WriteGardens(string data, string plan, bool icy = false, bool cloudy = false)
	{
		// A garden with ID DUMMY is written before gardens 1 and 2.
		StringBuilder x = new StringBuilder("<gardens><garden ID=\"DUMMY\"/>");
		for (int g = 1; g <= 2; g++)
		{
			// Only garden 1 gets the icy and cloudy flags. AppendFormat writes the bools as True
			// or False.
			x.AppendFormat("<garden ID=\"{0}\" icy=\"{1}\" cloudy=\"{2}\">", g, g == 1 && icy, g == 1 && cloudy);
			string[] rows = plan.Split('|');
			for (int i = 0; i < 6; i++)
				for (int j = 0; j < 6; j++)
				{
					char c = rows[i][j];
					// A '#' gives fld 2 and anything else 0. A digit gives flw with its value, so
					// '0' gives 0, and any other character gives -1.
					x.AppendFormat("<req i=\"{0}\" j=\"{1}\" fld=\"{2}\" flw=\"{3}\"/>", i, j, c == '#' ? 2 : 0, char.IsDigit(c) ? c - '0' : -1);
				}
			x.Append("</garden>");
		}
		// The gamedata folder must already exist. Garden and the countdown test create it before
		// calling this.
		File.WriteAllText(Path.Combine(data, "gamedata", "gardens.xml"), x.Append("</gardens>").ToString());
	}

	/// <summary>The map with garden 1 open and its how-to-play page seen; the garden is played.</summary>
	static Play Garden(bool icy = false, bool cloudy = false, string plan = Plan, int nextlevel = 6, int garden = 1)
	{
		Play p = new Play();
		Directory.CreateDirectory(Path.Combine(p.Data, "gamedata"));
		WriteGardens(p.Data, plan, icy, cloudy);
		// htp10shown is saved as True so the garden's how-to-play page does not open first.
		File.WriteAllText(Path.Combine(p.Data, "gamedata", "save.xml"),
			"<save><nextlevel>" + nextlevel + "</nextlevel><nextgarden>" + garden + "</nextgarden><htp10shown>True</htp10shown></save>");
		// The badge name is "spMapGardenBadge0" followed by the number, which gives 01 or 02 and
		// works only for single-digit gardens.
		p.ToMap().Do("tap spMapGardenBadge0" + garden).PopUpStill();
		p.Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_GARDEN/SS_GARDEN_NORMAL" && x.Phase == 2);
		return p;
	}

	static Vector3 Field(Play p, int i, int j)
	{
		// The cell offset is added to the board anchor's world position, then GameHost.ToScreen
		// turns the sum into tap coordinates.
		return GameHost.ToScreen(p.Get<GameObject>("AnchorGardenBoard").transform.position + p.Host.GC.GardenBoardCor2FldPos(i, j));
	}

	static Play TapField(Play p, int i, int j)
	{
		Vector3 v = Field(p, i, j);
		// InvariantCulture keeps '.' as the decimal sign in the command string.
		return p.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", v.x, v.y));
	}

	/// <summary>Selects tool k (0 path, 1 spade, 2..7 flowers, 8 water) through the arrows.</summary>
	static Play Tool(Play p, int k)
	{
		while (p.Get<int>("gardenactiveset") < k / 3) p.Do("tap spGardenArrowRight").Until(x => !x.Get<bool>("gardenrightarrowacting"));
		while (p.Get<int>("gardenactiveset") > k / 3) p.Do("tap spGardenArrowLeftGhost", "wait 0.1").Until(x => !x.Get<bool>("gardenleftarrowacting"));
		// The loops above move through pages of three tools by k / 3. Tool 8 needs page 2 and tool
		// 4 page 1, and each arrow tap waits until the arrow stops moving.
		p.Do("wait 0.1", "tap spGardenTool" + k.ToString("00"));
		Assert.Equal(k, p.Get<int>("gardenactivetool"));
		// The third screen entry of the selected tool and of the selection marker must match.
		Assert.Equal(p.Screen().Single(w => w[0] == "spGardenTool" + k.ToString("00"))[2], p.Screen().Single(w => w[0] == "spGardenSelectMarker")[2]);
		return p;
	}

	/// <summary>
	/// The tests below show Fields using 0 for plain ground, 1 for dug soil and 2 for path. Flowers
	/// uses -1 for none, flower kind plus 6 when planted and the kind alone once watered.
	/// </summary>
	static int[,] Fields(Play p) { return p.Get<int[,]>("GardenFields"); }
	static int[,] Flowers(Play p) { return p.Get<int[,]>("GardenFlowers"); }

	static Play LayPlan(Play p)
	{
		// Path along row 2, columns 0 to 3, then dig, plant tool 2 (kind 0) and water at (1, 2),
		// which reproduces Plan.
		Tool(p, 0);
		for (int j = 0; j < 4; j++) TapField(p, 2, j);
		Tool(p, 1);
		TapField(p, 1, 2);
		Tool(p, 2);
		TapField(p, 1, 2);
		Tool(p, 8);
		return TapField(p, 1, 2);
	}

	[Fact]
	public void WinningTheStagesLastLevelWalksToTheGardenWhoseFirstPopupExplainsIt()
	{
		Play p = new Play();
		TestLevels.Spec easy = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalreqres grr5=\"3\"/>" };
		// Five empty levels come before the easy level 6, and save.xml puts the player at level 6.
		TestLevels.Write(p.Data, new TestLevels.Spec(), new TestLevels.Spec(), new TestLevels.Spec(), new TestLevels.Spec(), new TestLevels.Spec(), easy);
		File.WriteAllText(Path.Combine(p.Data, "gamedata", "save.xml"), "<save><nextlevel>6</nextlevel></save>");
		p.ToMap().OpenLevel(6).StartLevel().Move(4, 4).Until(x => x.State.EndsWith("LEVELCOMPLETE") && x.Phase == 12);
		Assert.Contains("<nextgarden>1</nextgarden>", p.SaveFile);
		p.Do("tap GameButtonBG_PopUpBtnNext").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Get<DKSprite>("dspMapAvatar").m_Moving);
		// The avatar walks to garden 1, and its first popup is the garden's how-to-play page,
		// which is marked as seen in the save.
		p.UntilState("GS_PLAYING/SS_HTPPOPUP");
		Assert.True(p.IsShown("spHTPImage10_0"));
		Assert.Contains("<htp10shown>True</htp10shown>", p.SaveFile);
		p.Do("tap spPopUpBtnClose").Until(x => x.IsShown("spPopUpTextGardeningTime")).PopUpStill();
		Assert.True(p.IsShown("GameButtonBG_PopUpBtnPlay"));
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		Assert.Equal("MapBadgeGardenOn", p.Screen().Single(w => w[0] == "spMapGardenBadge01")[1]);
	}

	[Fact]
	public void TheGardenCountsDownRunsItsTimeBarAndShowsThePlan()
	{
		Play p = new Play();
		Directory.CreateDirectory(Path.Combine(p.Data, "gamedata"));
		WriteGardens(p.Data, Plan);
		File.WriteAllText(Path.Combine(p.Data, "gamedata", "save.xml"), "<save><nextlevel>6</nextlevel><nextgarden>1</nextgarden><htp10shown>True</htp10shown></save>");
		p.ToMap().Do("tap spMapGardenBadge01").PopUpStill().Do("tap GameButtonBG_PopUpBtnPlay");
		p.UntilShown("spGardenMsgReady");
		// Each Until waits for the next countdown digit, so 3, 2 and 1 must appear in that order.
		foreach (string digit in new[] { "Digit_Needed_3", "Digit_Needed_2", "Digit_Needed_1" })
			p.Until(x => x.Screen().Any(w => w[1] == digit));
		p.UntilShown("spGardenMsgGo").Until(x => x.State == "GS_GARDEN/SS_GARDEN_NORMAL");
		Assert.Equal(4, p.Shown("spGardenPlanField02").Count);
		Assert.Single(p.Shown("spGardenPlanFlower00"));
		float full = p.Get<DKSprite>("dspGardenTimeStripe").transform.localScale.x;
		p.Do("wait 2");
		// After two seconds the time bar has shrunk to between 90 and 99 percent of its starting
		// width.
		Assert.InRange(p.Get<DKSprite>("dspGardenTimeStripe").transform.localScale.x, full * 0.9f, full * 0.99f);
	}

	[Fact]
	public void ToolsLayPathsDigSoilPlantAndWaterFlowers()
	{
		Play p = Garden();
		Assert.Equal(0, p.Get<int>("gardenactivetool"));
		Tool(p, 0);
		Vector3 a = Field(p, 3, 0);
		// A drag along row 3 lays path on every cell it crosses. Each move keeps the starting y,
		// since the cells share a row.
		p.Do(string.Format("down {0} {1}", a.x, a.y));
		for (int j = 1; j < 4; j++) p.Do(string.Format("move {0} {1}", Field(p, 3, j).x, a.y));
		p.Do("up");
		for (int j = 0; j < 4; j++) Assert.Equal(2, Fields(p)[3, j]);
		TapField(p, 5, 5);
		// A lone path cell at (5,5) shows GardenPath00, while (3,1) inside a row of paths shows
		// another sprite.
		Assert.Equal("GardenPath00", p.Get<DKSprite[,]>("dspGardenFields")[5, 5].m_SpriteName);
		Assert.NotEqual("GardenPath00", p.Get<DKSprite[,]>("dspGardenFields")[3, 1].m_SpriteName);
		Tool(p, 1);
		TapField(p, 0, 0);
		Assert.Equal(1, Fields(p)[0, 0]);
		// The spade leaves a path cell as path (2).
		TapField(p, 3, 1);
		Assert.Equal(2, Fields(p)[3, 1]);
		Tool(p, 4);
		TapField(p, 0, 0);
		// Tool 4 plants kind 2, stored as 2 + 6 until watered. Planting on undug (0,1) leaves -1.
		Assert.Equal(2 + 6, Flowers(p)[0, 0]);
		TapField(p, 0, 1);
		Assert.Equal(-1, Flowers(p)[0, 1]);
		Tool(p, 8);
		TapField(p, 0, 0);
		// Watering turns 8 into 2 and sets the cell's field back to 0.
		Assert.Equal(2, Flowers(p)[0, 0]);
		Assert.Equal(0, Fields(p)[0, 0]);
		Tool(p, 0);
		p.Do("tap spGardenToolClear");
		// Clear leaves no active tool (-1), and the next tap on (0,0) removes its flower.
		Assert.Equal(-1, p.Get<int>("gardenactivetool"));
		TapField(p, 0, 0);
		Assert.Equal(-1, Flowers(p)[0, 0]);
	}

	[Fact]
	public void LayingThePlanWinsAndTheAvatarWalksToTheNextLevelWhichIsLocked()
	{
		Play p = LayPlan(Garden());
		p.UntilState("GS_GARDEN/SS_GARDEN_COMPLETED").UntilShown("spGardenMsgWin");
		p.Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Get<DKSprite>("dspMapAvatar").m_Moving);
		// The win saves nextlevel 7 before the map's unlock state for level 7 begins.
		Assert.Contains("<nextlevel>7</nextlevel>", p.SaveFile);
		p.Until(x => x.State.StartsWith("GS_UNLOCK"));
		Assert.Equal(7, p.Get<int>("curlevel"));
	}

	[Fact]
	public void WinningTheLastGardenShowsTheGameCompletedScreenOnce()
	{
		// With nextlevel 12, garden 2 is the last garden. After the congratulation screen,
		// replaying it ends on the map.
		Play p = LayPlan(Garden(nextlevel: 12, garden: 2));
		p.UntilState("GS_GAMECOMPLETED/SS_GARDEN_COMPLETED").UntilShown("spCongratulations");
		Assert.Contains("<gamecompletedshown>True</gamecompletedshown>", p.SaveFile);
		// 384, 512 is the middle of the default 768 by 1024 screen.
		p.Do("wait 2.5", "tap 384 512").Until(x => x.State == "GS_MENU/SS_MENU_MAIN" && x.Phase == 2);
		p.Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL");
		p.Do("tap spMapGardenBadge02").PopUpStill().Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_GARDEN/SS_GARDEN_NORMAL" && x.Phase == 2);
		LayPlan(p).Until(x => x.State == "GS_MAP/SS_MAP_NORMAL");
	}

	[Fact]
	public void WhenTimeIsUpRetryShowsThePreGardenPopupWhoseCloseLeavesAndSkipCountsAsAWin()
	{
		// Waiting 61 runs the garden's time out, and then the popup must stand still.
		Play p = Garden().Do("wait 61").Until(x => x.IsShown("GameButtonBG_PopUpBtnRetry")).PopUpStill();
		Assert.Equal("GS_GARDEN/SS_GARDEN_TIMEUP", p.State);
		Assert.True(p.IsShown("GameButtonBG_PopUpBtnSkipGarden"));
		p.Do("tap GameButtonBG_PopUpBtnRetry").Until(x => x.IsShown("spPopUpTextGardeningTime")).PopUpStill();
		p.Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_GARDEN/SS_GARDEN_NORMAL" && x.Phase == 2);
		p.Do("wait 61").Until(x => x.IsShown("GameButtonBG_PopUpBtnRetry")).PopUpStill();
		p.Do("tap GameButtonBG_PopUpBtnRetry").Until(x => x.IsShown("spPopUpTextGardeningTime")).PopUpStill();
		// Closing the pre-garden popup after a retry goes back to the map. No spGarden object
		// stays shown and nextlevel stays 6.
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1).Do("wait 1");
		Assert.Empty(p.Shown("spGarden"));
		Assert.Contains("<nextlevel>6</nextlevel>", p.SaveFile);
		p.Do("tap spMapGardenBadge01").PopUpStill().Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_GARDEN/SS_GARDEN_NORMAL" && x.Phase == 2);
		p.Do("wait 61").Until(x => x.IsShown("GameButtonBG_PopUpBtnSkipGarden")).PopUpStill();
		// Skip goes through the completed state like a win and moves nextlevel to 7.
		p.Do("tap GameButtonBG_PopUpBtnSkipGarden").UntilState("GS_GARDEN/SS_GARDEN_COMPLETED").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL");
		Assert.Contains("<nextlevel>7</nextlevel>", p.SaveFile);
	}

	[Fact]
	public void PastTheGardensLevelsSkipIsHiddenAndCloseOrExitLeaveToTheMap()
	{
		Play p = Garden(nextlevel: 7).Do("wait 61").Until(x => x.IsShown("GameButtonBG_PopUpBtnRetry")).PopUpStill();
		// With nextlevel 7 the save is past this garden's level, so no skip button is offered.
		Assert.False(p.IsShown("GameButtonBG_PopUpBtnSkipGarden"));
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		p.Do("tap spMapGardenBadge01").PopUpStill().Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_GARDEN/SS_GARDEN_NORMAL" && x.Phase == 2);
		// Closing during a running garden also returns to the map.
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL");
	}

	[Fact]
	public void IceFormsCracksUnderTapsAndBlocksTheTools()
	{
		Play p = Garden(icy: true);
		p.Until(x => x.Shown("spIce3").Count > 0, 10);
		int[,] ice = p.Get<int[,]>("GardenIce");
		int fi = -1, fj = -1;
		// Picks the last icy cell in scan order. The taps after it show that cell starting at 3
		// and losing one level per tap.
		for (int i = 0; i < 6; i++) for (int j = 0; j < 6; j++) if (ice[i, j] > 0) { fi = i; fj = j; }
		Tool(p, 0);
		TapField(p, fi, fj);
		Assert.Equal(2, ice[fi, fj]);
		Assert.Equal(0, Fields(p)[fi, fj]);
		TapField(p, fi, fj);
		TapField(p, fi, fj);
		Assert.Equal(0, ice[fi, fj]);
		TapField(p, fi, fj);
		// After three taps clear the ice, the fourth tap lays path.
		Assert.Equal(2, Fields(p)[fi, fj]);
	}

	[Fact]
	public void CloudsBlockFieldsUntilASidewaysSwipeSendsThemAway()
	{
		Play p = Garden(cloudy: true);
		p.Until(x => x.Get<System.Collections.Generic.List<GardenCloud>>("gardenclouds").Count > 0, 10).Do("wait 0.5");
		GardenCloud cloud = p.Get<System.Collections.Generic.List<GardenCloud>>("gardenclouds")[0];
		int ci = cloud.m_i, cj = cloud.m_j;
		Tool(p, 0);
		// A tap on the clouded cell leaves it at 0.
		TapField(p, ci, cj);
		Assert.Equal(0, Fields(p)[ci, cj]);
		Vector3 a = Field(p, ci, cj);
		// A 90-pixel sideways drag over the cloud sends it away. It leaves the list, and the
		// reference then compares equal to null.
		p.Do(string.Format("down {0} {1}", a.x, a.y), string.Format("move {0} {1}", a.x + 30, a.y), string.Format("move {0} {1}", a.x + 90, a.y), "up", "wait 1");
		Assert.DoesNotContain(cloud, p.Get<System.Collections.Generic.List<GardenCloud>>("gardenclouds"));
		Assert.True(cloud == null);
		TapField(p, ci, cj);
		Assert.Equal(2, Fields(p)[ci, cj]);
	}
}
