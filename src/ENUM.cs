/*
 * Groups enumerations used across the game: flower codes, boosters, power-ups, the SAEB values
 * passed to DKSprite Move and Scale, sound and music indexes, and editor modes.
 */
using UnityEngine;

public class ENUM {
    public enum FLOWERTYPE {
        /// <summary>
        /// Only special codes are named here: -1, 100 (the default content of a new Field) and 101.
        /// Ordinary flower codes are plain ints.
        /// </summary>
        FLW_NONE = -1,
        FLW_RANDOM = 100,
		FLW_COUNT = 101
    };

	public enum GBOOSTER {
		GBOOST_MEGAPLAN = 0, GBOOST_MEGAHEATER, GBOOST_MEGAFAN
	};

    public enum BOOSTER {
        BOOST_PLUS5 = 0, BOOST_UNITOOL, BOOST_FIRSTAID
    };

    public enum POWERUP {
        PUP_UNITOOL = 0, PUP_SHEARS, PUP_PLUSONE, PUP_COLORCOLLECT, PUP_FLYSWATTER
    };

    /// <summary>
    /// Passed as the last argument to DKSprite Move and Scale; Fiver and FlyingFlower use SAEB_STOP
    /// and SAEB_PINGPONG1.
    /// </summary>
    public enum SAEB {
        SAEB_STOP = 0, SAEB_RESET, SAEB_DISABLE,
        SAEB_LOOP,
        SAEB_PINGPONG, SAEB_PINGPONG1, SAEB_PINGPONG1STAY, SAEB_PINGPONGRND,
        SAEB_INF, SAEB_PAUSE,
        SAEB_DESTROY
    };

    /// <summary>
    /// Values are cast to int for sfx.Play. 9 is unused, and 10 to 15 span SFX_MATCH to
    /// SFX_MATCH_LAST with no names between.
    /// </summary>
    public enum SFX {
        SFX_CLICK = 0, SFX_CLOSEPOPUP = 1, SFX_FEEDEND = 2, SFX_ZAP = 3, SFX_SWAPPING = 4,
        SFX_MATCHWATER = 5, SFX_MATCHROCK = 6, SFX_MATCHSPADE = 7, SFX_POP = 8,
        SFX_MATCH = 10, SFX_MATCH_LAST = 15,
        SFX_LEVELCOMPLETED = 16, SFX_SHOWSTAR = 17, SFX_REQRESCOLLECTED = 18,
        SFX_REQRESGOINGDOWN = 19, SFX_BUGDESTROYED = 20, SFX_COUNTDOWNFLOWERS = 21,
        SFX_GARDENPATH = 22, SFX_GARDENDIG = 23, SFX_GARDENWATER = 24,
        SFX_GARDENPLANTFLOWERS = 25, SFX_GARDENCLEAR = 26, SFX_CROSSMATCH = 27,
        SFX_MAPAVATARARRIVED = 28, SFX_ICEFORMING = 29, SFX_ICECRACK = 30,
        SFX_BUGSPLAT = 31, SFX_BUGSFLY = 32, SFX_BUGBORN = 33, SFX_GLASSBREAK = 34,
        SFX_CONGRATULATIONS = 35
    };

    public enum MUS {
        MUS_MAINMENU = 0,
        MUS_GARDEN = 10
    };

    public enum EDITOR_EDITMODE {
        EDIT_PLACEFIELD = 0, EDIT_REMOVEFIELD, EDIT_PLACEFLOWER, EDIT_PLACESPAWNER, EDIT_PLACEJELLY, EDIT_PLACEBUG, EDIT_PLACEGREENHOUSE, EDIT_PLACECOBWEB
    };

}
