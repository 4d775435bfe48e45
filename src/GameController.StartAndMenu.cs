/*
 * Boots the game and runs its front end. Awake publishes the instance; Start then derives the
 * screen scale, loads data, allocates board, map and garden arrays, and builds the anchors, motion
 * lists, sprite albums, sound channels and store, and sets gameup last. Each Update samples mouse
 * input into shared fields, and FrameMove hands the frame to one handler chosen by gs. Each
 * handler steps through an integer phase over many frames. The main menu and unlock screen each
 * pair an Init that creates sprites in an album with a Free that clears the album and moves on to
 * the next state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public partial class GameController : MonoBehaviour
{
	/// <summary>
	/// Setting Instance in Awake makes it available before any Start runs, since Unity calls every
	/// Awake first.
	/// </summary>
	void Awake()
	{
		Instance = this;
	}
	void Start()
	{
		//region Scaling calculations
		SCRASPECT = SCRW / SCRH;
		// The real pixel size is compared with the design size SCRW x SCRH. For example, with a
		// 640x960 design on a 1536x2048 screen, the ratios are 2.4 and about 2.13. Both are at
		// least 1.2, so hi-res mode doubles the design to 1280x1920.
		curscrw = Screen.width;
		curscrh = Screen.height;
		curaspect = (float)curscrw / curscrh;
		if (curscrw / SCRW >= 1.2f && curscrh / SCRH >= 1.2f)
		{
			HIRES = true;
			HILOMULT = 2;
			HILOEXT = "HI";
			SCRW *= 2;
			SCRH *= 2;
		}
		// Making the orthographic size half of SCRH makes the camera show exactly SCRH world units
		// vertically at any resolution. The visible width is therefore SCRH times the screen
		// aspect.
		Camera.main.orthographicSize = SCRH / 2;
		// Calculate SCALE factor
		// SCRW and SCRH reflect the traditional resolution of the game
		// Get the scaling factor from the width it has to fit into
		SCALEX = curscrw / SCRW;
		SCALEY = curscrh / SCRH;
		SCALE = 1;
		// SCALE drops below 1 only on screens narrower than the design aspect, so the design width
		// still fits. For example, with a 640x960 design on 640x1136, the aspect is 0.563 against
		// 0.667, so SCALE is about 0.845. The visible width is 960*0.563 = 540, and 640*0.845 =
		// 540. On wider screens SCALE stays 1.
		if ((float) curscrw / curscrh < SCRW / SCRH)
		{
			SCALE = curaspect / SCRASPECT;
		}
		// Change !!!IMPORTANT!!! Global Variables
		vSCALE = new Vector3(SCALE, SCALE);
		//endregion
		//region Assets loading and arrays initialization
		fileManager.initialize();
		// The loaders run before the level arrays are sized, because NUMLEVELS is used just below.
		// LoadGame runs after the allocation, so saved stars and scores have arrays to fill.
		LoadGameParams();
		LoadLevels();
		LoadGardens();
		LoadMapCoords();
		// Each array has NUMLEVELS + 1 slots, so every level number from 1 up to NUMLEVELS can
		// index it directly.
		levelstars = new int[NUMLEVELS + 1];
		levelscores = new int[NUMLEVELS + 1];
		LoadGame();
		//endregion
		//region Board Extraneous stuff
		BOARDBGRELPOS = new Vector3[] { new Vector3(-FIELDW / 2, FIELDH / 2), new Vector3(FIELDW / 2, FIELDH / 2), new Vector3(-FIELDW / 2, -FIELDH / 2),
								 	    new Vector3(-FIELDW / 2, FIELDH / 2), new Vector3(FIELDW / 2, FIELDH / 2), new Vector3(FIELDW / 2, -FIELDH / 2), 
								 	    new Vector3(-FIELDW / 2, -FIELDH / 2), new Vector3(-FIELDW / 2, FIELDH / 2), new Vector3(FIELDW / 2, FIELDH / 2), 
								 	    new Vector3(FIELDW / 2, -FIELDH / 2), new Vector3(-FIELDW / 2, -FIELDH / 2), new Vector3(-FIELDW / 2, FIELDH / 2) };
		//Board cutoff helper variables
		PLUSCOORDS = new Vector3(FIELDW / 2 - 16 * HILOMULT, -FIELDH / 2 + 16 * HILOMULT);
		BoardFields = new Field[BOARDHF, BOARDWF];
		BoardFieldExists = new bool[BOARDHF, BOARDWF];
		BoardCutOffFieldExists = new bool[BOARDHF, BOARDWF];
		BoardCutOffPressure = new int[BOARDHF, BOARDWF];
		//endregion
		//region Board Pluses
		BoardPlusValues = new int[BOARDHF, BOARDWF];
		BoardPlusAffected = new bool[BOARDHF, BOARDWF];
		dspPowerUpFieldMarker = new DKSprite[BOARDWF];
		//endregion
		//region SpriteManager, Belt, Default Material, Rendering order
		SM.GC = this; // The sprite manager does not have a MonoBehaviour Single Instance, so it needs this to access its singleton variable
		SM.LoadSpriteDefs();
		// matSpriteBG and matPixelSnapBG are the inspector materials themselves. The action
		// materials are copies, so their render queue of 3000 can differ from the background's
		// 2000 and sprites drawn with them come after the background.
		matSpriteBG = matSprite; matSpriteAction = new Material(matSprite); // The source materials serve the background
		matPixelSnapBG = matPixelSnap; matPixelSnapAction = new Material(matPixelSnap);
		matSpriteBG.renderQueue = 2000;
		matPixelSnap.renderQueue = 2000;
		matSpriteAction.renderQueue = 3000;
		matPixelSnapAction.renderQueue = 3000;
		DefaultMaterial = matSpriteBG;
		//endregion
		//region Master Anchors: TL, TC, TR, C, BL, BC, BR
		// Top Left & Bottom Right are fixed:
		AnchorCenterScaled = new GameObject("AnchorCenterScaled"); 
		AnchorCenterScaled.transform.localScale = vSCALE;
		AnchorCenterScaled.transform.localPosition = Vector3.zero;
		// Board
		AnchorBoard = new GameObject("AnchorBoard");
		AnchorBoard.transform.parent = AnchorCenterScaled.transform;
		ancbrdpos = new Vector3(0, -53 * HILOMULT);
		ancbrddelta = Vector3.zero;
		AnchorBoard.transform.localPosition = ancbrdpos;
		AnchorBoard.transform.localScale = SCALEONE;
		AnchorTL = new GameObject("AnchorTL");
		AnchorTL.transform.parent = AnchorCenterScaled.transform;
		AnchorTL.transform.localScale = SCALEONE;
		// The y offsets are divided by SCALE so that, after the parent's scaling, they land on the
		// real top or bottom edge. The x offsets are not divided. For example, at SCALE 0.845,
		// -320 becomes -270 in world space, which is the left edge of the 540-wide view.
		AnchorTL.transform.localPosition = new Vector3(-SCRW/2, SCRH/2/SCALE);
		AnchorBL = new GameObject("AnchorBL");
		AnchorBL.transform.parent = AnchorCenterScaled.transform;
		AnchorBL.transform.localScale = SCALEONE;
		AnchorBL.transform.localPosition = new Vector3(-SCRW/2, -SCRH/2/SCALE);
		AnchorBC = new GameObject("AnchorBC");
		AnchorBC.transform.parent = AnchorCenterScaled.transform;
		AnchorBC.transform.localScale = SCALEONE;
		AnchorBC.transform.localPosition = new Vector3(0, -SCRH/2/SCALE);
		AnchorBR = new GameObject("AnchorBR");
		AnchorBR.transform.parent = AnchorCenterScaled.transform;
		AnchorBR.transform.localScale = SCALEONE;
		AnchorBR.transform.localPosition = new Vector3(SCRW/2, -SCRH/2/SCALE);
		// Map
		AnchorMap = new GameObject("AnchorMap");
		AnchorMap.transform.parent = AnchorCenterScaled.transform;
		AnchorMap.transform.localScale = SCALEONE;
		AnchorMap.transform.localPosition = Vector3.zero;
		//endregion
		//region Screen Safe Position Constants: PopUpPosBelowScreen, MsgPosAboveScreen
		POPUPPOSBELOW = new Vector3(0, Round((-SCRH/2/SCALE) - 445 * HILOMULT));
		POPUPPOSWITHFB = Vector3.zero;
		MSGPOSABOVE = new Vector3(0, Round((SCRH/2/SCALE) + 180.5f * HILOMULT));
		//endregion
		//region Board stuff
		BoardFields = new Field[BOARDHF, BOARDWF];
		BoardFieldExists = new bool[BOARDHF, BOARDWF];
		BoardMatches = new int[BOARDHF, BOARDWF, 5];
		BoardQueenBugCnt = new int[BOARDHF, BOARDWF];

		// The board background grid is two cells larger in each direction than the board, which
		// leaves one cell of border on every side.
		dspBoardBG = new DKSprite[BOARDHF + 2, BOARDWF + 2];
		dspBoardFeature = new DKSprite[BOARDHF, BOARDWF];
		BoardBGFirst = new int[BOARDHF + 2, BOARDWF + 2];
		
		dspFlowers = new DKSprite[BOARDHF, BOARDWF];
		dspBugs = new DKSprite[BOARDHF, BOARDWF];
		dspGreenhouses = new DKSprite[BOARDHF, BOARDWF];
		dspCobwebs = new DKSprite[BOARDHF, BOARDWF];
		dspPluses = new DKSprite[BOARDHF, BOARDWF];

		flowerbox = new int[REGULARFLOWERS];
		dspFlowerBox = new DKSprite[REGULARFLOWERS];
		dspFlowerSticker =	new DKSprite[REGULARFLOWERS];
		dspPopUpCollected =	new DKSprite[REGULARFLOWERS];
		nPopUpCollected =	new DKNumber[REGULARFLOWERS];
		CollectedFlowers = new int[REGULARFLOWERS];
		//endregion
		//region Goal
		GoalRequiredResources = new Dictionary<int, int>(); dspReqRes = new Dictionary<int, DKSprite>(); nReqRes = new Dictionary<int, DKNumber>();
		handpos = new Vector3(203, -45) * HILOMULT;
		SCOREBARW *= HILOMULT;
		//endregion
		// General Purpose Move Lists 1) Jump Scale, 2) Popup Show, 3) Popup Hide, 4) Popup Msg Show, 5) Popup Msg Hide
		BTNJUMPLIST.Add(new DKSprite.MSWP(BTNJUMP1STSCALE, BTNJUMPPARTDUR));
		BTNJUMPLIST.Add(new DKSprite.MSWP(SCALEONE, BTNJUMPPARTDUR));
		BTNJUMPLIST.Add(new DKSprite.MSWP(BTNJUMP2NDSCALE, BTNJUMPPARTDUR));
		BTNJUMPLIST.Add(new DKSprite.MSWP(SCALEONE, BTNJUMPPARTDUR));
		SCALESHOWLIST.Add(new DKSprite.MSWP(SCALESHOWHIDESCALE, SCALESHOWHIDELONGDUR));
		SCALESHOWLIST.Add(new DKSprite.MSWP(SCALEONE, SCALESHOWHIDESHORTDUR));
		SCALEHIDELIST.Add(new DKSprite.MSWP(SCALESHOWHIDESCALE, SCALESHOWHIDESHORTDUR));
		SCALEHIDELIST.Add(new DKSprite.MSWP(Vector3.zero, SCALESHOWHIDELONGDUR));
		POPUPSHOWLIST.Add(new DKSprite.MSWP(new Vector3(0, 50) * HILOMULT, 0.20f));
		POPUPSHOWLIST.Add(new DKSprite.MSWP(new Vector3(0, -10) * HILOMULT, BTNJUMPPARTDUR));
		POPUPSHOWLIST.Add(new DKSprite.MSWP(new Vector3(0, 0) * HILOMULT, BTNJUMPPARTDUR));
		POPUPHIDELIST.Add(new DKSprite.MSWP(new Vector3(0, 60) * HILOMULT, BTNJUMPPARTDUR));
		POPUPHIDELIST.Add(new DKSprite.MSWP(POPUPPOSBELOW, 0.20f));
		POPUPSHOWLISTWFB.Add(new DKSprite.MSWP(POPUPPOSWITHFB + new Vector3(0, 50) * HILOMULT, 0.20f));
		POPUPSHOWLISTWFB.Add(new DKSprite.MSWP(POPUPPOSWITHFB + new Vector3(0, -10) * HILOMULT, BTNJUMPPARTDUR));
		POPUPSHOWLISTWFB.Add(new DKSprite.MSWP(POPUPPOSWITHFB, BTNJUMPPARTDUR));
		POPUPHIDELISTWFB.Add(new DKSprite.MSWP(POPUPPOSWITHFB + new Vector3(0, 60) * HILOMULT, BTNJUMPPARTDUR));
		POPUPHIDELISTWFB.Add(new DKSprite.MSWP(POPUPPOSBELOW, 0.20f));
		MSGSHOWLIST.Add(new DKSprite.MSWP(new Vector3(0, -50) * HILOMULT, 0.20f));
		MSGSHOWLIST.Add(new DKSprite.MSWP(Vector3.zero, BTNJUMPPARTDUR));
		MSGHIDELIST.Add(new DKSprite.MSWP(new Vector3(0, -50) * HILOMULT, BTNJUMPPARTDUR));
		MSGHIDELIST.Add(new DKSprite.MSWP(MSGPOSABOVE, 0.20f));
		// The album numbers rise for the groups meant to sit over others: backgrounds use 1,
		// pop-ups and messages 7, and the unlock album created in InitUnibill uses 8.
		alBG = SM.CreateAlbum(1);
		alMM = SM.CreateAlbum(2);
		alMap = SM.CreateAlbum(2);
		alBoard = SM.CreateAlbum(2);
		alFlowers = SM.CreateAlbum(3);
		alPluses = SM.CreateAlbum(4);
		alGreenhouses = SM.CreateAlbum(4);
		alinterfacepriority = (int)LAYER.INTERFACE;
		alInterface = SM.CreateAlbum(alinterfacepriority);
		alLivesBar = SM.CreateAlbum(6);
		alBugs = SM.CreateAlbum(6);
		alPopUp = SM.CreateAlbum(7);
		alMsg = SM.CreateAlbum(7);
		alGarden = SM.CreateAlbum(1);
		alGardenIce = SM.CreateAlbum(2);
		alGardenClouds = SM.CreateAlbum(3);
		dspMapBG = new DKSprite[NUMMAPBGS];
		dspMapLevels =	 new DKSprite[NUMLEVELS + 1];
		dspMapGardens =	 new DKSprite[NUMSTAGES + 1];
		dspMapStars =    new DKSprite[NUMLEVELS + 1];
		nMapLevels =	 new DKNumber[NUMLEVELS + 1];
		nMapGardens =	 new DKNumber[NUMSTAGES + 1];
		// The map scroll range spans about eight screen heights below the start. Both limits are
		// widened by (1 - SCALE) * SCRH / SCALE / 2 when SCALE is below 1.
		MapMinY = -8 * SCRH + (1 - SCALE) * SCRH / SCALE / 2; // Borders from General Design
		MapMaxY = (-(1 - SCALE) * SCRH / SCALE / 2);
		MAPBORDER *= HILOMULT;
		MAPBORDERSPEED *= HILOMULT;
		//endregion
		//region Garden presets
		GardenFields = new int[GARDENHF, GARDENWF];
		GardenFlowers = new int[GARDENHF, GARDENWF];
		dspGardenFields = new DKSprite[GARDENHF, GARDENWF];
		dspGardenFlowers = new DKSprite[GARDENHF, GARDENWF];
		dspGardenPlan = new DKSprite[GARDENHF, GARDENWF];
		dspGardenIce = new DKSprite[GARDENHF, GARDENWF];
		GardenIce = new int[GARDENHF, GARDENWF];
		dspGardenTools = new DKSprite[GARDENNUMTOOLS];
		// These in-place multiplications assume Start runs once. Running them again would double
		// the hi-res garden constants a second time.
		GARDENTOOLSPOS *= HILOMULT;
		GARDENTOOLSDIST *= HILOMULT;
		GARDENIFACEUPPOSHIGH *= HILOMULT;
		GARDENIFACEUPPOSLOW *= HILOMULT;
		GARDENIFACEDOWNPOSHIGH *= HILOMULT;
		GARDENIFACEDOWNPOSLOW *= HILOMULT;
		GARDENTIMEBARW *= HILOMULT;
		GARDENPLANPOS *= HILOMULT;
		GARDENPLANADVX *= HILOMULT;
		GARDENPLANADVY *= HILOMULT;
		GARDENCOUNTDOWNPOS *= HILOMULT;
		GARDENTOOLSSPEED *= HILOMULT;
		GARDENFIELDW *= HILOMULT;
		GARDENFIELDH *= HILOMULT;
		//endregion
		//region Fonts
		GameFont1.Init("GameFont1"); GameFont2.Init("GameFont2");
		//endregion
		//region Sound Controllers
		mus = new GameObject().AddComponent<SoundController>();
		mus.name = "SndCtrl mus";
		// The sound index is padded with zeros, so sfx.Play((int)ENUM.SFX.SFX_MATCHSPADE) loads "snd/s007" and music 3 loads
		// "snd/m03".
		mus.formatstring = "snd/m{0:d2}";
		mus.priority = 0;
		amb = new GameObject().AddComponent<SoundController>();
		amb.name = "SndCtrl amb";
		amb.formatstring = "snd/a{0:d2}";
		amb.priority = 0;
		sfx = new GameObject().AddComponent<SoundController>();
		sfx.name = "SndCtrl sfx";
		sfx.formatstring = "snd/s{0:d3}";
		sfx.priority = 0;
		// When music or sound effects are switched off in the saved settings loaded above, the
		// channel starts at volume 0 rather than stopping, so toggling later only needs to change
		// the volume.
		musvol = MUSICVOLUME;
		if (!musicon)
		{
			musvol = 0;
		}
		mus.Volume = musvol;
		sfxvol = 1;
		if (!sfxon)
		{
			sfxvol = 0;
		}
		// The ambient channel follows the music switch, as the settings music toggle sets it.
		amb.Volume = musvol;
		sfx.Volume = sfxvol;
		//endregion
		//region Unibill
		InitUnibill();
		//endregion
		gameup = true;
	}
	/// <summary>
	/// Input is read once per frame into shared fields, so every handler reached through FrameMove
	/// sees the same press and release. The z coordinate is zeroed because ScreenToWorldPoint
	/// returns the camera's depth for a screen point with z 0.
	/// </summary>
	void Update()
	{
		dt = Time.deltaTime;
		mpointer = Input.mousePosition;
		lmbpressed = Input.GetMouseButtonDown(0);
		lmbisdown = Input.GetMouseButton(0);
		lmbreleased = Input.GetMouseButtonUp(0);
		mposw = Camera.main.ScreenToWorldPoint(mpointer);
		mposw.z = 0;
        FrameMove();
    }
	void LateUpdate()
	{
	}
	void OnApplicationQuit()
	{
		// Clear runs before Purge so the sprites are released before the manager drops what is
		// left.
		SM.Clear(); SM.Purge();
	}
	/// <summary>
	/// Exactly one branch runs per frame, chosen by gs. A handler that changes gs takes effect on
	/// the next frame. Values matching no branch do nothing.
	/// </summary>
	void FrameMove()
	{
		//-- Game States
		if (gs == GS.GS_START) FrameMove_Start();
		else if (gs == GS.GS_SPLASH) FrameMove_Splash(); // Initial Studio presentation
		else if (gs == GS.GS_MENU) FrameMove_Menu();
		else if (gs == GS.GS_MAP) FrameMove_Map();
		else if (gs == GS.GS_PLAYING) FrameMove_Playing();
		else if (gs == GS.GS_GARDEN) FrameMove_Garden();
		//-- End Game States
		else if (gs == GS.GS_GAMECOMPLETED) FrameMove_GameCompleted();
        else if (gs == GS.GS_UNLOCK) FrameMove_Unlock();

        return;
	}
	/// <summary>
	/// This state moves on only after Start has set gameup. It then removes the loading quad, asks
	/// Chartboost to cache its ads, and enters the splash state.
	/// </summary>
	void FrameMove_Start()
	{
		if (gameup)
		{
			GameObject go = GameObject.Find("QuadLoading");
			if (go != null)
			{
				Destroy(go);
				go = null;
			}
			ChartboostSDK.Chartboost.cacheMoreApps(ChartboostSDK.CBLocation.MainMenu);
			ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.MainMenu);
			ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.LevelComplete);
			ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.GameOver);
			gs = GS.GS_SPLASH; phase = 0;
		}
	}
	//region Splash
	// -- SPLASH
	void FrameMove_Splash()
	{
		// The splash state lasts only two frames. Phase 0 moves to 100, and phase 100 calls
		// InitMainMenu, which switches gs to GS_MENU.
		if (phase == 0)
		{
			phase = 100;
		}
		else if (phase == 100)
		{
			InitMainMenu();
		}
	}
	//endregion
	//region Main Menu FrameMove & Init and Free
	void FrameMove_Menu()
	{
		if (ss == SS.SS_MENU_MAIN) FrameMove_Menu_Main();
	} 
	void FrameMove_Menu_Main()
	{
		// Phase 0 waits for the background fade-in started by InitMainMenu, then fades in the
		// buttons. Phase 1 waits until nothing in alMM is still fading before starting the
		// breathing animations.
		if (phase == 0)
		{
			if (!dspMMBG.m_Fading)
			{
				dgbMMBtnPlay.Enable(); dgbMMBtnPlay.Fade(0,1,THEFADEDUR);
				dspMMBtnSettings.Enable(); dspMMBtnSettings.Fade(0,1,THEFADEDUR);
				if (!unlocked)
				{
					dgbUnlock.Enable(); dgbUnlock.Fade(0, 1, THEFADEDUR);
				}
				phase++;
			}
		}
		else if (phase == 1)
		{
			if (!alMM.HasFadingSprites())
			{
				dgbMMBtnPlay.Breathe(); Breathe(dspMMBtnSettings);
				if (!unlocked) dgbUnlock.Breathe();
				phase++;
			}
		}
		else if (phase == 2)
		{
			// Phase 2 is the idle menu. The More Games sprite appears once Chartboost reports
			// cached apps, and the unlock button is hidden as soon as unlocked becomes true, for
			// example after a purchase.
			bool pressedSettingsBtn = false;
			if (!dspMoreGames.isEnabled() && ChartboostSDK.Chartboost.hasMoreApps(ChartboostSDK.CBLocation.MainMenu)) dspMoreGames.Enable();
			if (unlocked)
			{
				dgbUnlock.Disable();
			}
			if (lmbpressed)
			{
				if (MPointerInGameButton(dgbMMBtnPlay,false))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					FreeMainMenu();
					// Leaving for the map frees the menu first, then builds the map and scrolls it
					// to nextlevel.
					InitMap(); AdjustMapPosToLevel(nextlevel);
				}
				else if (MPointerInSprite(dspMMBtnSettings, false))
				{
					pressedSettingsBtn = true; 
				}
				else if (MPointerInSprite(dspMoreGames, false))
				{
					if (lmbpressed)
					{
						ChartboostSDK.Chartboost.showMoreApps(ChartboostSDK.CBLocation.MainMenu);
					}
				}
				else if (MPointerInGameButton(dgbUnlock,false))
				{
					if (lmbpressed)
					{
						sfx.Play((int)ENUM.SFX.SFX_CLOSEPOPUP, false, sfxvol);
						FreeMainMenu();
						// nextgs tells FreeUnlockScreen to rebuild the main menu when the unlock
						// screen closes. The return skips the settings check below for this frame.
						nextgs = GS.GS_MENU;
						InitUnlockScreen();
                        return;
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.Escape))
			{
				pressedSettingsBtn = true;
			}
			if (pressedSettingsBtn)
			{
				sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
				// The jump scale list plays on the settings button while the pop-up slides in and
				// the other buttons fade out. Phase 3 then waits for the slide to finish before
				// accepting taps.
				dspMMBtnSettings.ScaleListSet(BTNJUMPLIST);
				dspMMBtnSettings.ScaleListExecute(ENUM.SAEB.SAEB_STOP); 
				PopUpSlideIn(false);
				dgbMMBtnPlay.Fade(1, 0, 0.3f); dspMMBtnSettings.Fade(1, 0, 0.5f);
				dgbUnlock.Fade(1, 0, 0.3f);
				phase++;
			}
		}
		else if (phase == 3)
		{
			if (!dspPopUpBG.m_Moving)
			{
				phase++;
			}
		}
		else if (phase == 4)
		{
			if (lmbpressed)
			{
				if (MPointerInSprite(dspPopUpBtnClose, false))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					PopUpSlideOut(); 
					// Restore main menu
					dspMMBtnSettings.SetScale(BREATHINGSMALLSCALE); 
					Breathe(dspMMBtnSettings);
					dgbMMBtnPlay.Fade(0, 1, 0.3f); dspMMBtnSettings.Fade(0, 1, 0.3f);
					if (!unlocked) dgbUnlock.Fade(0, 1, 0.3f);
					phase = 2;
				}
				else if (MPointerInSprite(dspPopUpBtnMusic, false))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol); 
					// Both Volume and SetVolumeAll are set on the music and ambient channels, so
					// sounds already playing change as well as later ones. SaveGame then keeps the
					// switch.
					if (musicon) { musicon = false; dspPopUpMusicOff.Enable(); musvol = 0; mus.Volume = musvol; mus.SetVolumeAll(musvol); amb.Volume = musvol; amb.SetVolumeAll(musvol); }
					else { musicon = true; dspPopUpMusicOff.Disable(); musvol = MUSICVOLUME; mus.Volume = MUSICVOLUME; mus.SetVolumeAll(musvol); amb.Volume = musvol; amb.SetVolumeAll(musvol); }
					SaveGame();
				}
				else if (MPointerInSprite(dspPopUpBtnSound, false))
				{
					// Turning sound off plays the click before the volume drops to 0, and turning
					// it on plays it after the volume returns to 1, so the click is heard either
					// way.
					if (sfxon) { sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol); sfxon = false; dspPopUpSoundOff.Enable(); sfxvol = 0; sfx.Volume = sfxvol; sfx.SetVolumeAll(sfxvol); }
					else { sfxon = true; dspPopUpSoundOff.Disable(); sfxvol = 1; sfx.Volume = sfxvol; sfx.SetVolumeAll(sfxvol); sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol); }
					SaveGame();
				}
				else if (MPointerInGameButton(dgbPopUpBtnHTP, false))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					PopUpSlideOut(); phase = 50;
				}
				else if (MPointerInGameButton(dgbPopUpBtnExitGame, false))
				{
					Application.Quit();
				}
			}
		}
		else if (phase == 50)
		{
			// Phase 50 waits for the settings pop-up to slide out, then replaces it with the
			// how-to-play pop-up from its first page and slides that in.
			if (!dspPopUpBG.m_Moving)
			{
				FreePopUpMMSettings(); htpcurpage = 0;
				InitPopUpHTP();
				PopUpSlideIn(false); phase++;
			}
		}
		else if (phase == 51)
		{
			if (!dspPopUpBG.m_Moving)
			{
				// Once the slide ends, the current state and phase 52 are stored in the htpnext
				// fields. gs then switches to GS_PLAYING with SS_HTPPOPUP, so from the next frame
				// FrameMove runs FrameMove_Playing.
				htpnextgs = gs; htpnextss = ss; htpnextphase = 52;
				gs = GS.GS_PLAYING; ss = SS.SS_HTPPOPUP; phase = 0;
			}
		}
		else if (phase == 52)
		{
			// Phase 52 rebuilds the settings pop-up that phase 50 freed and restores the
			// breathing, faded-in buttons before going back to idle phase 2.
			InitPopUpMMSettings(); 
			dspMMBtnSettings.SetScale(BREATHINGSMALLSCALE); Breathe(dspMMBtnSettings);
			dgbMMBtnPlay.Fade(0, 1, 0.3f); dspMMBtnSettings.Fade(0, 1, 0.3f);
			if (!unlocked) dgbUnlock.Fade(0, 1, 0.3f);
			phase = 2;
			}
	}
	void InitMainMenu()
	{
		// The background material is restored here because pop-up and unlock setup switch
		// DefaultMaterial to the action material.
		DefaultMaterial = matSprite;
		mus.Play((int)ENUM.MUS.MUS_MAINMENU, true, 0, true); 
		mus.FadeIn((int)ENUM.MUS.MUS_MAINMENU, MUSFADEDUR); curmusic = (int)ENUM.MUS.MUS_MAINMENU;
		dspMMBG = SM.CreateSprite("bg/MMBG", alBG, null, 1024, 1024, 1, 0f, 0f); dspMMBG.name = "spMMBG";
		dspMMBG.SetMasterScale(SCALEONE * HILOMULT);
		// General Buttons
		dgbMMBtnPlay = CreateGameButton("PopUpBtnPlay", "ButtonGreen", alMM, null, new Vector3(0, 0) * HILOMULT);
		dgbMMBtnPlay.SetScale(BREATHINGSMALLSCALE);
		dgbMMBtnPlay.Disable();
		dspMMBtnSettings = 
			SM.CreateSpriteFromAtlas("MMBtnSettings", alMM, AnchorBL.transform, 1, 0f, 0f);
		// Dividing by SCALE cancels the root anchor's scale, so this button keeps the same
		// on-screen size on narrow screens.
		dspMMBtnSettings.SetMasterScale(new Vector3(1 / SCALE, 1 / SCALE));
		dspMMBtnSettings.SetScale(BREATHINGSMALLSCALE);
		dspMMBtnSettings.SetPosVec(new Vector3(70, 65) * HILOMULT);
		dspMMBtnSettings.Disable();
		InitPopUpMMSettings();
		dspMoreGames = SM.CreateSprite("BG/MoreGames", alMM, AnchorBL.transform, 256, 128); dspMoreGames.name = "spMoreGames";
		dspMoreGames.SetMasterScale(SCALEONE * HILOMULT);
		dspMoreGames.SetPosVec(new Vector3(620f, 129) * HILOMULT);
		dspMoreGames.Disable();
		dgbUnlock = CreateGameButton("btnUnlock", "ButtonRed", alMM, AnchorBC.transform, new Vector3(0, 65) * HILOMULT);
		dgbUnlock.SetScale(BREATHINGSMALLSCALE);
		dgbUnlock.Disable();
		dspMMBG.Fade(0,1,THEFADEDUR);
		gs = GS.GS_MENU; ss = SS.SS_MENU_MAIN; phase = 0;
	}
	/// <summary>
	/// The settings button and More Games sprite were created in alMM, so after alMM.Clear only
	/// their references are dropped here. Game buttons get their own Free call.
	/// </summary>
	void FreeMainMenu()
	{
		FreePopUpMMSettings();
		if (dspMMBG != null) { SM.DestroySprite(dspMMBG); dspMMBG = null; }
		alMM.Clear();
		dspMMBG = null;
		dgbMMBtnPlay.Free(); dgbMMBtnPlay = null;
		dspMMBtnSettings = null;
		dspMoreGames = null;
		dgbUnlock.Free(); dgbUnlock = null;
		SM.Purge();
	}
	//endregion
	//region Popup Background
	void InitPopUpBG()
	{
		// DefaultMaterial is switched to the action material before the pop-up sprites are
		// created. The black cover is stretched 120 times, divided by SCALE, and stays disabled
		// until used.
		DefaultMaterial = matSpriteAction;
		dspPopUpBlack = SM.CreateSpriteFromAtlas("Black", alPopUp, AnchorCenterScaled.transform, 1, 0f, 0f);
		dspPopUpBlack.SetMasterScale(new Vector3(120, 120) / SCALE); dspPopUpBlack.SetPosVec(Vector3.zero); dspPopUpBlack.Disable();
		// The pop-up starts at the below-screen rest position. The frame pieces, texture and close
		// button are children of dspPopUpBG, so they move with it when it slides.
		dspPopUpBG = SM.CreateSpriteFromAtlas("PopUpBG", alPopUp, AnchorCenterScaled.transform, 1, 0f, 0f);
		dspPopUpBG.SetPosVec(POPUPPOSBELOW);
		dspPopUpBGTexture = SM.CreateSpriteFromAtlas("PopUpBGTexture", alPopUp, dspPopUpBG.transform, 1, 0f, 0f);
		dspPopUpBGTexture.SetMasterScale(new Vector3(4, 4.04f)); 
		dspPopUpBGTexture.SetPosVec(new Vector3(0, 0) * HILOMULT);
		dspPopUpBGLeft = SM.CreateSpriteFromAtlas("PopUpBGLeft", alPopUp, dspPopUpBG.transform, 2, 1f, 1f); 
		dspPopUpBGLeft.SetMasterScale(new Vector3(1.01f, 1));
		dspPopUpBGLeft.SetRotation(90);
		dspPopUpBGLeft.SetPosVec(new Vector3(-354, 376) * HILOMULT);
		dspPopUpBGRight = SM.CreateSpriteFromAtlas("PopUpBGRight", alPopUp, dspPopUpBG.transform, 0, 0f, 0f);
		dspPopUpBGRight.SetMasterScale(new Vector3(1.01f, 1));
		dspPopUpBGRight.SetRotation(-90);
		dspPopUpBGRight.SetPosVec(new Vector3(354, 376) * HILOMULT);
		dspPopUpBGTop = SM.CreateSpriteFromAtlas("PopUpBGTop", alPopUp, dspPopUpBG.transform, 0, 0f, 0f);
		dspPopUpBGTop.SetPosVec(new Vector3(-354, 440) * HILOMULT);
		dspPopUpBGBottom = SM.CreateSpriteFromAtlas("PopUpBGBottom", alPopUp, dspPopUpBG.transform, 0, 0f, 0f);
		dspPopUpBGBottom.SetPosVec(new Vector3(-354, -374) * HILOMULT);
		dspPopUpBtnClose = SM.CreateSpriteFromAtlas("PopUpBtnClose", alPopUp, dspPopUpBG.transform, 1, 0f, 0f);
		dspPopUpBtnClose.SetPosVec(new Vector3(331, 380) * HILOMULT);
	}
	void FreePopUpBG()
	{
		// Clearing alPopUp covers every pop-up sprite created in InitPopUpBG. The fields are then
		// nulled so no code keeps using released sprites.
		alPopUp.Clear();
		dspPopUpBlack = null;
		dspPopUpBG = null;
		dspPopUpBGTop = null;
		dspPopUpBGLeft = null;
		dspPopUpBGRight = null;
		dspPopUpBGBottom = null;
		dspPopUpBGTexture = null;
		dspPopUpBtnClose = null;
	}
	//endregion
	//region Ads
	/// <summary>
	/// Shows the interstitial cached for this location, if the ad network has one.
	/// </summary>
	void Ads_ShowInterstitial(ChartboostSDK.CBLocation location)
	{
		if (ChartboostSDK.Chartboost.hasInterstitial(location))
		{
			ChartboostSDK.Chartboost.showInterstitial(location);
		}
	}
	/// <summary>
	/// The game goes on once no ad is on screen.
	/// </summary>
	bool Ads_ProceedWithGame()
	{
		return !ChartboostSDK.Chartboost.isShowing;
	}
	//endregion
	//region Unlock Screen
	void InitUnibill()
	{
		// If the store fails to initialise, unlocked stays false and unibillReady makes the unlock
		// screen show the connection failure instead of calling the store. alUnlock is created
		// here, so InitUnlockScreen depends on Start having run.
		unibillReady = Billing.Store.Initialise();
		// A full game bought before is on the store's record.
		unlocked = unibillReady && Billing.Store.IsPurchased("fullgame");
		alUnlock = SM.CreateAlbum(8);
	}
	void InitUnlockScreen()
	{
		DefaultMaterial = matSpriteAction;
		spUnlockBG = SM.CreateSpriteFromAtlas("UnlockBG", alUnlock, AnchorCenterScaled.transform, 1, 0f, 0f);
		spUnlockClose = SM.CreateSpriteFromAtlas("PopUpBtnClose", alUnlock, spUnlockBG.transform, 1, 0f, 0f);
		spUnlockClose.SetPosVec(new Vector3(331, 380) * HILOMULT);
		dgbUnlockNow = CreateGameButton("UnlockBtnNow", "ButtonGreen", alUnlock, spUnlockBG.transform, new Vector3(0, -150) * HILOMULT);
		dgbUnlockAlreadyPaid = CreateGameButton("UnlockBtnAlreadyPaid", "ButtonRed", alUnlock, spUnlockBG.transform, new Vector3(0, -300) * HILOMULT);
		// All four status messages are created up front but disabled. FrameMove_Unlock only
		// switches their visibility.
		spUnlockProcessing = SM.CreateSpriteFromAtlas("UnlockProcessing", alUnlock, spUnlockBG.transform, 1, 0f, 0f);
		spUnlockFailedPurchase = SM.CreateSpriteFromAtlas("UnlockFailedPurchase", alUnlock, spUnlockBG.transform, 1, 0f, 0f);
		spUnlockFailedRestore = SM.CreateSpriteFromAtlas("UnlockFailedRestore", alUnlock, spUnlockBG.transform, 1, 0f, 0f);
		spUnlockFailedConnect = SM.CreateSpriteFromAtlas("UnlockFailedConnect", alUnlock, spUnlockBG.transform, 1, 0f, 0f);
		spUnlockProcessing.Disable();
		spUnlockFailedPurchase.Disable();
		spUnlockFailedRestore.Disable();
		spUnlockFailedConnect.Disable();
		gs = GS.GS_UNLOCK; phase = 0;
	}
	void FreeUnlockScreen()
	{
		alUnlock.Clear();
		dgbUnlockNow.Free(); dgbUnlockNow = null;
		dgbUnlockAlreadyPaid.Free(); dgbUnlockAlreadyPaid = null;
		spUnlockBG = spUnlockClose = spUnlockProcessing = null;
		spUnlockFailedPurchase = spUnlockFailedRestore = spUnlockFailedConnect = null;
		SM.Purge();
		// Back to where the unlock screen was opened from: the main menu or the map.
		if (nextgs == GS.GS_MAP)
		{
			InitMap(); AdjustMapPosToLevel(nextlevel);
		}
		else
		{
			InitMainMenu();
		}
	}
	void FrameMove_Unlock()
	{
		// Phase 0 takes the buttons, phase 1 waits for the store's answer, phase 2 shows a failure
		// message until the next tap.
		if (phase == 0)
		{
			if (lmbpressed)
			{
				if (MPointerInSprite(spUnlockClose, false))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					FreeUnlockScreen();
				}
				else if (MPointerInGameButton(dgbUnlockNow, false) || MPointerInGameButton(dgbUnlockAlreadyPaid, false))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					// The pointer is tested again to tell the two buttons apart. The result is
					// kept in shouldrestore so phase 1 can show the restore failure or the
					// purchase failure.
					shouldrestore = MPointerInGameButton(dgbUnlockAlreadyPaid, false);
					if (!unibillReady)
					{
						spUnlockFailedConnect.Enable();
						phase = 2;
					}
					else
					{
						if (shouldrestore) Billing.Store.Restore();
						else Billing.Store.Purchase("fullgame");
						spUnlockProcessing.Enable();
						phase = 1;
					}
				}
			}
		}
		else if (phase == 1)
		{
			// Poll runs once per frame while processing is shown. None keeps the screen waiting in
			// this phase. Purchased or Restored unlocks the game and closes the screen, and any
			// other answer shows the matching failure.
			Billing.StoreAnswer answer = Billing.Store.Poll();
			if (answer == Billing.StoreAnswer.None)
			{
				return;
			}
			spUnlockProcessing.Disable();
			if (answer == Billing.StoreAnswer.Purchased || answer == Billing.StoreAnswer.Restored)
			{
				unlocked = true;
				FreeUnlockScreen();
			}
			else
			{
				if (shouldrestore) spUnlockFailedRestore.Enable();
				else spUnlockFailedPurchase.Enable();
				phase = 2;
			}
		}
		else if (phase == 2)
		{
			// Any tap hides all three failure messages, whichever was shown, and reopens the
			// buttons in phase 0.
			if (lmbpressed)
			{
				spUnlockFailedPurchase.Disable();
				spUnlockFailedRestore.Disable();
				spUnlockFailedConnect.Disable();
				phase = 0;
			}
		}
	}
	//endregion
}
