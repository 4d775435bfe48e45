/*
 * The tests restart Play on the same data folder to check what persists: progress in save.xml, and
 * user copies of levels, map places and gardens written by the SaveLevels, SaveGardens and
 * SaveMapCoords calls and then edited by hand. Other tests cover a large screen that switches to
 * the doubled HI assets, the music, ambience and effect controllers (reading their non-public
 * Sounds dictionary through reflection), and the DK widgets (button, spline, price, timer, sprite,
 * text) with ordinary and unusual input.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>Saved progress, the user copies of the data files, the HI assets, sound and the DK widgets.</summary>
public class SaveAndAssetsTests
{
	[Fact]
	public void ProgressSurvivesARestartWithTheSameDataFolder()
	{
		Play p = new Play();
		TestLevels.Spec easy = new TestLevels.Spec { Rows = TestLevels.CalmWith(4, 3, 4, 5), Goals = "<goalreqres grr5=\"3\"/>" };
		TestLevels.Write(p.Data, easy, new TestLevels.Spec());
		// This level's goal is three flower-5s. The move at (4, 4) completes it, and phase 12 is
		// the point at which the score is read.
		p.ToMap().OpenLevel(1).StartLevel().Move(4, 4).Until(x => x.State.EndsWith("LEVELCOMPLETE") && x.Phase == 12);
		int score = p.Get<int>("Score");

		// A new Play on the same Data folder reads only what was written to disk.
		Play again = new Play(p.Data).ToMap();
		Assert.Equal("MapBadgeOn", again.Screen().Single(w => w[0] == "spMapBadge002")[1]);
		Assert.Equal("MapStars3", again.Screen().Single(w => w[0] == "spMapStars001")[1]);
		// Entry 1 of levelscores holds level 1's score.
		Assert.Equal(score, again.Get<int[]>("levelscores")[1]);
		again.OpenLevel(1);
		Assert.True(again.IsShown("nPopUpScore") || again.Screen().Any(w => w[1].StartsWith("Digit_Needed_")));
		Assert.Equal(3, again.Shown("spPopUpStar").Count(w => w[1] == "PopUpStar"));
		again.Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.Idle);
		Assert.False(again.IsShown("spPopUpHTPBar"));
	}

	[Fact]
	public void SavedLevelsGardensAndMapPlacesAreReadBackAndAnEditedCopyShows()
	{
		// No levels are written, so the map comes from the bundled data.
		Play p = new Play().ToMap();
		string dir = Path.Combine(p.Data, "gamedata");
		string[] badges = p.Screen().Where(w => w[0].StartsWith("spMapBadge") || w[0].StartsWith("spMapGardenBadge")).Select(w => string.Join(" ", w)).ToArray();
		// Fields 2 and 3 of each screen entry are taken as a pair; 14 distinct pairs means no two
		// badges share a place.
		Assert.Equal(14, badges.Select(b => b.Split(' ')[2] + " " + b.Split(' ')[3]).Distinct().Count());
		// SaveLevels writes levels.xml into the gamedata folder, which the copy below reads back
		// and the edits below change.
		p.Host.GC.SaveLevels();

		Play copy = new Play(p.Data).ToMap();
		Assert.Equal(badges, copy.Screen().Where(w => w[0].StartsWith("spMapBadge") || w[0].StartsWith("spMapGardenBadge")).Select(w => string.Join(" ", w)).ToArray());
		copy.Host.GC.SaveGardens();
		copy.Host.GC.SaveMapCoords();

		XmlDocument levels = new XmlDocument();
		levels.Load(Path.Combine(dir, "levels.xml"));
		// The first moves element is the one level 1 starts with, as the MovesLeft check at the
		// end shows.
		levels.GetElementsByTagName("moves")[0].InnerText = "7";
		levels.Save(Path.Combine(dir, "levels.xml"));
		XmlDocument coords = new XmlDocument();
		coords.Load(Path.Combine(dir, "mapcoords.xml"));
		((XmlElement)coords.GetElementsByTagName("level")[1]).SetAttribute("x", "250");
		coords.Save(Path.Combine(dir, "mapcoords.xml"));
		XmlDocument gardens = new XmlDocument();
		gardens.Load(Path.Combine(dir, "gardens.xml"));
		// The second garden is saved as icy.
		Assert.Equal("True", ((XmlElement)gardens.GetElementsByTagName("garden")[1]).GetAttribute("icy"));

		Play edited = new Play(p.Data).ToMap();
		// Badge 002's field 2 reflects the edited x, so the restart read the user mapcoords.xml.
		Assert.Equal("634", edited.Screen().Single(w => w[0] == "spMapBadge002")[2]);
		edited.OpenLevel(1).StartLevel();
		Assert.Equal(7, edited.Get<int>("MovesLeft"));
	}

	[Fact]
	public void ALargeScreenUsesTheHiAssetsAndTapsLandOnTheDoubledSprites()
	{
		Play p = new Play(width: 1536, height: 2048).Do("wait 2");
		// At 1536×2048 the game uses the HI set: a multiplier of 2, a doubled button width and a
		// field width of 168.
		Assert.Equal(2, GameController.HILOMULT);
		Assert.Equal("HI", GameController.HILOEXT);
		Assert.Equal(220f, SM.SpriteDefs["MMBtnSettings"].rcFrame.width);
		Assert.True(p.Host.GC.GameFont1.Height >= 64);
		p.ToMap().OpenLevel(1).StartLevel();
		Assert.Equal(168, p.Host.GC.FIELDW);
		DKSprite hand = p.Get<DKSprite>("dspHand");
		// Moves lists the board's available moves; taking the first one costs one of the 20.
		p.Move(p.Get<List<GameController.sCoord>>("Moves")[0].i, p.Get<List<GameController.sCoord>>("Moves")[0].j);
		Assert.Equal(19, p.Get<int>("MovesLeft"));

		Play g = new Play(width: 1536, height: 2048);
		// CreateDirectory returns the folder so save.xml can be written straight into it.
		// nextgarden 1 and htp10shown open garden 1 without its help page.
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(g.Data, "gamedata")).FullName, "save.xml"), "<save><nextlevel>6</nextlevel><nextgarden>1</nextgarden><htp10shown>True</htp10shown></save>");
		g.ToMap().Do("tap spMapGardenBadge01").PopUpStill().Do("tap GameButtonBG_PopUpBtnPlay").Until(x => x.State == "GS_GARDEN/SS_GARDEN_NORMAL" && x.Phase == 2);
		g.Do("tap spGardenTool01");
		Assert.Equal(1, g.Get<int>("gardenactivetool"));
		// The tool strip slides left and right at one speed.
		int steps = 0;
		// steps goes up once per Until check while the strip slides right and down once per check
		// while it slides left. A net of −1 to 1 means both slides took about as many checks.
		g.Do("tap spGardenArrowRight").Until(x => { steps++; return !x.Get<bool>("gardenrightarrowacting"); });
		g.Do("wait 0.1", "tap spGardenArrowLeftGhost").Until(x => { steps--; return !x.Get<bool>("gardenleftarrowacting"); });
		Assert.InRange(steps, -1, 1);
	}

	static Dictionary<int, Sound> Sounds(SoundController c)
	{
		// Reads the controller's non-public Sounds field, which holds the live sounds by id.
		return (Dictionary<int, Sound>)typeof(SoundController).GetField("Sounds", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(c);
	}

	[Fact]
	public void MusicFadesInAmbiencePlaysInALevelEffectsEndAndTogglesSetWhatIsPlaying()
	{
		Play p = new Play().Do("wait 0.2");
		SoundController mus = p.Host.GC.mus, amb = p.Host.GC.amb, sfx = p.Host.GC.sfx;
		Assert.True(mus.isPlaying(0));
		float early = mus.GetVolume(0);
		p.Do("wait 1.5");
		Assert.True(mus.GetVolume(0) > early);
		// After 1.5 seconds of fade-in the music volume matches musvol to three decimals.
		Assert.Equal(p.Host.GC.musvol, mus.GetVolume(0), 3);

		p.Do("tap spMMBtnSettings");
		Assert.True(sfx.isPlaying(0));
		p.Do("wait 0.5");
		// Effect 0 is no longer in Sounds once it has finished.
		Assert.False(Sounds(sfx).ContainsKey(0));
		// A paused effect waits to be resumed; closing a paused one leaves the others to resume.
		sfx.Play(0, false, 1f);
		sfx.Pause(0, true);
		p.Do("wait 1");
		// A paused effect keeps its entry past the time it would have ended.
		Assert.True(Sounds(sfx).ContainsKey(0));
		sfx.Pause(0, false);
		Assert.True(sfx.isPlaying(0));
		sfx.Play(1, false, 1f);
		sfx.PauseAll(true);
		// Closing effect 0 while everything is paused must not stop effect 1 from resuming.
		sfx.Close(0);
		sfx.PauseAll(false);
		Assert.True(sfx.isPlaying(1));
		p.Do("wait 0.5", "tap spPopUpBtnMusic");
		Assert.Equal(0f, mus.GetVolume(0));

		TestLevels.Write(p.Data, new TestLevels.Spec());
		Play l = new Play(p.Data).ToMap().OpenLevel(1).StartLevel();
		// amb is read again because l is a new Play with its own controllers.
		amb = l.Host.GC.amb;
		Assert.True(amb.isPlaying(1));
		Assert.False(l.Host.GC.mus.isPlaying(0));
		l.Do("tap spMMBtnSettings").PopUpStill().Do("tap spPopUpBtnSound");
		Assert.Equal(0f, l.Host.GC.sfxvol);
		l.Do("tap GameButtonBG_PopUpBtnQuitLevel").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL");
		// Leaving the level stops the ambience.
		Assert.False(amb.isPlaying(1));

		// The ambience follows the music switch, not the sound switch.
		Play q = new Play();
		TestLevels.Write(q.Data, new TestLevels.Spec());
		File.WriteAllText(Path.Combine(q.Data, "gamedata", "save.xml"), "<save><sfxon>False</sfxon></save>");
		q.ToMap().OpenLevel(1).StartLevel().Do("wait 2");
		// With sfxon False in the save, the ambience still reaches musvol.
		Assert.Equal(q.Host.GC.musvol, q.Host.GC.amb.GetVolume(1), 3);
	}

	[Fact]
	public void TheWidgetsShowTheirSpritesAndValues()
	{
		Play p = new Play().Do("wait 0.1");
		GameController gc = p.Host.GC;
		Album album = gc.alInterface;
		DKButton button = gc.CreateButton("OK", 200, 60, new Vector3(0, 0), album, gc.AnchorCenterScaled.transform);
		Assert.Equal("button-normal", button.BGSprite.m_SpriteName);
		// The background's scale carries the button's width and height, so SetScale(2, 2, 1) turns
		// 200×60 into 400×120.
		Assert.Equal(200f, button.BGSprite.transform.localScale.x);
		Assert.Equal(60f, button.BGSprite.transform.localScale.y);
		Assert.NotNull(button.Label);
		button.Disable();
		Assert.False(button.BGSprite.isEnabled() || button.Label.Sprite.isEnabled());
		button.Enable();
		button.SetScale(new Vector3(2, 2, 1));
		Assert.Equal(400f, button.BGSprite.transform.localScale.x);
		Assert.Equal(120f, button.BGSprite.transform.localScale.y);

		GameObject mover = new GameObject("mover");
		// Three points and a duration of 1; after 0.5 the mover is somewhere between the ends, and
		// after 1.2 it is exactly on the last point.
		DKSpline spline = gc.CreateSpline(mover.transform, new List<Vector3> { new Vector3(0, 0), new Vector3(100, 50), new Vector3(200, 0) }, 1f);
		spline.Animate();
		p.Do("wait 0.5");
		Assert.False(spline.completed);
		Assert.InRange(mover.transform.position.x, 20f, 180f);
		p.Do("wait 0.7");
		Assert.True(spline.completed);
		Assert.Equal(new Vector3(200, 0), mover.transform.position);

		DKPrice price = new GameObject("price").AddComponent<DKPrice>();
		price.Init("Digit_Needed_", album, Vector3.zero, 3.5f);
		// 3.5 is shown as dollar, 3, dot, 5, 0 in Price_Digit_1 to Price_Digit_5, and no
		// Price_Digit_0 exists.
		Assert.Equal(new[] { "Digit_Needed_Dollar", "Digit_Needed_3", "Digit_Needed_Dot", "Digit_Needed_5", "Digit_Needed_0" },
			p.Screen().Where(w => w[0] == "Price_Digit_1" || w[0] == "Price_Digit_2" || w[0] == "Price_Digit_3" || w[0] == "Price_Digit_4" || w[0] == "Price_Digit_5").Select(w => w[1]).ToArray());
		Assert.DoesNotContain(p.Screen(), w => w[0] == "Price_Digit_0");

		DKTimer timer = new GameObject("timer").AddComponent<DKTimer>();
		timer.Init(4, "Digit_Needed_", album, Vector3.zero, 125);
		// 125 seconds is 2·60 + 5, shown as 02:05.
		Assert.Equal(new[] { "Digit_Needed_0", "Digit_Needed_2", "Digit_Needed_Colon", "Digit_Needed_0", "Digit_Needed_5" },
			p.Screen().Where(w => w[0].StartsWith("Timer_Digit")).Select(w => w[1]).ToArray());

		// A spline runs again after it has completed; one Destroy takes a price or a timer away.
		spline.Animate();
		p.Do("wait 0.5");
		Assert.False(spline.completed);
		p.Do("wait 0.7");
		Assert.True(spline.completed);
		price.Destroy();
		timer.Destroy();
		p.Do("wait 0.1");
		// Unity's overloaded == makes a destroyed component compare equal to null.
		Assert.True(price == null && timer == null);
		Assert.DoesNotContain(p.Screen(), w => w[0].StartsWith("Price_Digit") || w[0].StartsWith("Timer_Digit"));
	}

	[Fact]
	public void SpritesTextsAndSplinesTakeUnusualInput()
	{
		Play p = new Play().Do("wait 0.1");
		GameController gc = p.Host.GC;
		Album album = gc.alInterface;

		// An unknown name leaves the sprite and its count as they were; a texture sprite takes an atlas name.
		DKSprite flower = SM.CreateSpriteFromAtlas("Flower01", album);
		// SprRefCnt counts uses per sprite name. A failed SetSprite leaves it unchanged, and a
		// successful switch lowers the old name's count by one.
		int count = SM.SprRefCnt["Flower01"];
		Assert.False(flower.SetSprite("NoSuchSprite"));
		Assert.Equal(count, SM.SprRefCnt["Flower01"]);
		Assert.True(flower.SetSprite("Flower02"));
		Assert.Equal(count - 1, SM.SprRefCnt["Flower01"]);
		Assert.True(SM.CreateSprite(new Texture2D(8, 8, TextureFormat.RGBA32, false, false), album, null, 8, 8).SetSprite("Flower03"));

		// Ping-pong turns on the last frame, without showing the first one in between.
		DKSprite wings = SM.CreateSpriteFromAtlas("BugWings0", album);
		wings.Animate("BugWings", 1, 0, 5, 0.2f, ENUM.SAEB.SAEB_PINGPONG);
		List<string> frames = new List<string>();
		// One frame name is recorded after each zero-length wait, for ten steps.
		for (int f = 0; f < 10; f++) { p.Do("wait 0"); frames.Add(wings.m_SpriteName); }
		int turn = frames.IndexOf("BugWings5");
		// Between the first BugWings5 and the next BugWings4 no BugWings0 may appear.
		Assert.DoesNotContain("BugWings0", frames.Skip(turn).TakeWhile(n => n != "BugWings4"));

		// A glyph is copied from its own rows, also one on the texture's bottom edge, and an empty line is kept.
		DKFont font = new DKFont { Tex = new Texture2D(2, 4, TextureFormat.RGBA32, false, false), Height = 4, LineSpacing = 4 };
		// Eight different red values make any misplaced or flipped row show up in the comparisons.
		Color[] glyph = Enumerable.Range(0, 8).Select(k => new Color(k / 8f, 0f, 0f, 1f)).ToArray();
		font.Tex.SetPixels(0, 0, 2, 4, glyph);
		font.Chars['A'] = new DKFont.CharDescriptor { Width = 2, Height = 4, XAdvance = 2 };
		DKText text = gc.CreateText("A\n\nA", font, 0, 1f, album, null, Vector3.zero, 1);
		Texture2D tex = (Texture2D)typeof(DKText).GetField("m_tex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(text);
		// Three lines of height 4 give 12 rows. In Unity the first line is on top at y 8, the last
		// at y 0 and the empty middle line is transparent.
		Assert.Equal(12, tex.height);
		Assert.Equal(glyph, tex.GetPixels(0, 8, 2, 4));
		Assert.Equal(glyph, tex.GetPixels(0, 0, 2, 4));
		Assert.All(tex.GetPixels(0, 4, 2, 4), c => Assert.Equal(0f, c.a));

		// A path with a repeated point is still followed to its end.
		GameObject mover = new GameObject("mover");
		DKSpline spline = null;
		// The spline is built on a task that must finish within 5000 ms, so a path that never
		// finishes building fails the test instead of hanging it.
		Assert.True(System.Threading.Tasks.Task.Run(() => spline = gc.CreateSpline(mover.transform, new List<Vector3> { new Vector3(0, 0), new Vector3(0, 0), new Vector3(100, 0) }, 1f)).Wait(5000));
		spline.Animate();
		p.Do("wait 1.2");
		Assert.Equal(new Vector3(100, 0), mover.transform.position);
	}
}
