/*
 * Checks the level map from a prepared save file and from pointer input: badge, star, pointer and
 * avatar sprites for each level, scrolling by drag, glide and the border pull-back, and the map's
 * settings popup. Every check reads the host's sprite listing or GameController fields through
 * Play.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The level map.</summary>
public class MapTests
{
	/// <summary>
	/// The level is padded to three digits, so level 3 looks for "spMapBadge003". Screen also lists
	/// sprites off screen, and Single fails if the badge is missing or appears twice.
	/// </summary>
	static string Badge(Play p, int level) { return p.Screen().Single(w => w[0] == "spMapBadge" + level.ToString("000"))[1]; }

	[Fact]
	public void MapShowsBadgesStarsNumbersPointerAndAvatarAtTheNextLevel()
	{
		Play p = new Play();
		// No levels are written in this test, so the folder for the save file is created here.
		Directory.CreateDirectory(Path.Combine(p.Data, "gamedata"));
		File.WriteAllText(Path.Combine(p.Data, "gamedata", "save.xml"),
			"<save><nextlevel>3</nextlevel><nextgarden>0</nextgarden><lst001>2</lst001><lst002>3</lst002></save>");
		p.ToMap();
		Assert.Equal("MapBadgeOn", Badge(p, 3));
		Assert.Equal("MapBadgeOff", Badge(p, 4));
		Assert.Equal("MapBadgeOff", Badge(p, 6));
		Assert.Equal("MapBadgeLock", Badge(p, 7));
		Assert.Equal("MapBadgeLock", Badge(p, 12));
		Assert.Equal("MapStars2", p.Screen().Single(w => w[0] == "spMapStars001")[1]);
		Assert.Equal("MapStars3", p.Screen().Single(w => w[0] == "spMapStars002")[1]);
		Assert.DoesNotContain(p.Screen(), w => w[0] == "spMapStars003");
		Assert.Equal("MapBadgeGardenOff", p.Screen().Single(w => w[0] == "spMapGardenBadge01")[1]);
		// Levels 1 to 3 each show one number.
		Assert.Equal(3, p.Screen().Count(w => w[1] == "Digit_Map_1" || w[1] == "Digit_Map_2" || w[1] == "Digit_Map_3"));
		string[] badge = p.Screen().Single(w => w[0] == "spMapBadge003");
		string[] pointer = p.Screen().Single(w => w[0] == "spMapPointer");
		// The pointer sits exactly on the level 3 badge: words 2 and 3 are its x and y.
		Assert.Equal(badge[2] + " " + badge[3], pointer[2] + " " + pointer[3]);
		string[] avatar = p.Screen().Single(w => w[0] == "spMapAvatarFrame");
		Assert.Equal(badge[2], avatar[2]);
		// The avatar frame shares the badge's x and has a larger y.
		Assert.True(float.Parse(avatar[3]) > float.Parse(badge[3]));

		p.OpenLevel(2);
		Assert.Equal(3, p.Shown("spPopUpStar").Count(w => w[1] == "PopUpStar"));
	}

	[Fact]
	public void DraggingScrollsTheMapAReleaseGlidesAndTheBorderPullsItBack()
	{
		Play p = new Play().ToMap();
		float start = p.Get<float>("MapY");
		p.Do("down 400 700", "move 400 600", "move 400 500");
		// Two moves of 100 pixels down move the map by 200, checked to one decimal place.
		Assert.Equal(start - 200, p.Get<float>("MapY"), 1);
		p.Do("move 400 400", "up");
		float released = p.Get<float>("MapY");
		p.Do("wait 0.3");
		// After release the map keeps moving for at least 50 more within 0.3 seconds.
		Assert.True(p.Get<float>("MapY") < released - 50, "glides on");
		p.Do("wait 2");
		float stopped = p.Get<float>("MapY");
		p.Do("wait 0.5");
		Assert.Equal(stopped, p.Get<float>("MapY"));

		// Four long drags push the map well past its border.
		for (int k = 0; k < 4; k++) p.Do("down 400 100", "move 400 1000", "up");
		Assert.True(p.Get<float>("MapY") > -100);
		p.Do("wait 3");
		// After 3 seconds the border has pulled it back to exactly -100.
		Assert.Equal(-100f, p.Get<float>("MapY"), 1);
	}

	[Fact]
	public void MapSettingsToggleSoundOpenHowToPlayAndGoToTheMainMenu()
	{
		// From the map, PopUpStill waits until the settings popup has stopped sliding.
		Play p = new Play().ToMap().Do("tap spMMBtnSettings").PopUpStill();
		Assert.True(p.IsShown("GameButtonBG_PopUpBtnMainMenu"));
		p.Do("tap spPopUpBtnSound", "wait 0.2");
		Assert.Single(p.Shown("spPopUpSoundMusicOff"));
		Assert.Contains("<sfxon>False</sfxon>", p.SaveFile);
		p.Do("tap GameButtonBG_PopUpBtnHTP").UntilState("GS_PLAYING/SS_HTPPOPUP");
		Assert.True(p.IsShown("spHTPImage00_0"));
		p.Do("tap spPopUpBtnClose").Until(x => x.State == "GS_MAP/SS_MAP_NORMAL" && x.Phase == 1);
		// Escape on the map opens the same settings popup.
		p.Do("key escape").PopUpStill();
		p.Do("tap GameButtonBG_PopUpBtnMainMenu").Until(x => x.State == "GS_MENU/SS_MENU_MAIN" && x.IsShown("GameButtonBG_PopUpBtnPlay"));
		Assert.DoesNotContain(p.Screen(), w => w[0].StartsWith("spMapBadge"));
	}
}
