/*
 * Builds and tears down the pop-up panels (pre-garden, garden time-up, how-to-play) and the
 * level-complete message board, animates them with waypoint move lists, keeps the score bar and
 * stars in step with the score, and runs the per-frame state machines for play and for the
 * scrolling level map. Sprites come from the atlas lists alPopUp, alMsg and alInterface, and most
 * pop-up parts are parented to dspPopUpBG, so moving that one sprite carries the whole panel. A
 * pop-up must be built before PopUpSlideIn, which drives dspPopUpBlack and dspPopUpBG. The map
 * logic advances a phase counter each frame. Setting gs, ss and phase hands control to another
 * FrameMove routine, and the saved prelevelnext*, pregardennext* and htpnext* values record where
 * to come back to.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameController : MonoBehaviour {
	#region "SETUP"
	//-------
	// Init
	void InitPopUpPreGarden() {
		// The shared background is built first because the text and play button below are parented
		// to dspPopUpBG and use its transform.
		InitPopUpBG();
		dspPopUpTextGardeningTime = SM.CreateSpriteFromAtlas("PopUpTextGardeningTime", alPopUp, dspPopUpBG.transform, 1, 0, 0);
		dspPopUpTextGardeningTime.SetMasterScale(SCALEONE*1.33f);
		// Offsets are written in one unit and multiplied by HILOMULT, like every position in this
		// file.
		dspPopUpTextGardeningTime.SetPosVec(new Vector3(0, 60)*HILOMULT);

		dgbPopUpBtnPlay = CreateGameButton("PopUpBtnPlay", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(0,-267)*HILOMULT);
		dgbPopUpBtnPlay.Breathe();
	}

	//------
	// Free
	void FreePopUpPreGarden() {
		// The text sprite only needs its reference dropped after FreePopUpBG, while the game
		// button has its own Free, called before nulling.
		FreePopUpBG();
			dspPopUpTextGardeningTime = null;
		dgbPopUpBtnPlay.Free();
		dgbPopUpBtnPlay = null;
	}

	//-------
	// Init
	void InitPopUpGardenBG() {
		// Set before the sprites below are created; ShowMessageBoard does the same before creating
		// its sprites.
		DefaultMaterial = matSpriteAction;

		dspPopUpBlack = SM.CreateSpriteFromAtlas("Black", alPopUp, AnchorCenterScaled.transform, 1, 0, 0);
		// The black overlay is scaled by 120/SCALE, and it starts disabled until PopUpSlideIn
		// enables it and fades it to half alpha.
		dspPopUpBlack.SetMasterScale(new Vector3(120, 120)/SCALE);
		dspPopUpBlack.SetPosVec(Vector3.zero);
		dspPopUpBlack.Disable();

		dspPopUpBG = SM.CreateSpriteFromAtlas("PopUpBG", alPopUp, AnchorCenterScaled.transform, 1, 0, 0);
		// The panel rests at POPUPPOSBELOW, the same point PopUpSlideOut sends it back to, and
		// PopUpSlideIn moves it from there.
		dspPopUpBG.SetPosVec(POPUPPOSBELOW);

		dspPopUpBGTexture = SM.CreateSpriteFromAtlas("PopUpBGTexture", alPopUp, dspPopUpBG.transform, 1, 0, 0);
		dspPopUpBGTexture.SetMasterScale(new Vector3(4, 4.04f));
		dspPopUpBGTexture.SetPosVec(new Vector3(0,0)*HILOMULT);
		
		// The left and right edges mirror each other: rotated +90 and -90, at x -354 and 354, with
		// the same y of 376 and the same 1.01 x-scale.
		dspPopUpBGLeft = SM.CreateSpriteFromAtlas("PopUpBGLeft", alPopUp, dspPopUpBG.transform, 2, 1, 1);
		dspPopUpBGLeft.SetMasterScale(new Vector3(1.01f, 1));
		dspPopUpBGLeft.SetRotation(90);
		dspPopUpBGLeft.SetPosVec(new Vector3(-354, 376)*HILOMULT);

		dspPopUpBGRight = SM.CreateSpriteFromAtlas("PopUpBGRight", alPopUp, dspPopUpBG.transform, 0, 0, 0);
		dspPopUpBGRight.SetMasterScale(new Vector3(1.01f, 1));
		dspPopUpBGRight.SetRotation(-90);
		dspPopUpBGRight.SetPosVec(new Vector3(354, 376)*HILOMULT);

		dspPopUpBGTop = SM.CreateSpriteFromAtlas("PopUpBGTop", alPopUp, dspPopUpBG.transform, 0, 0, 0);
		// Top and bottom edges share x -354 and sit at y 440 and -374.
		dspPopUpBGTop.SetPosVec(new Vector3(-354, 440)*HILOMULT);
			
		dspPopUpBGBottom = SM.CreateSpriteFromAtlas("PopUpBGBottom", alPopUp, dspPopUpBG.transform, 0, 0, 0);
		dspPopUpBGBottom.SetPosVec(new Vector3(-354, -374)*HILOMULT);

		dspPopUpBtnClose = SM.CreateSpriteFromAtlas("PopUpBtnClose", alPopUp, dspPopUpBG.transform, 1, 0, 0);
		dspPopUpBtnClose.SetPosVec(new Vector3(331, 380)*HILOMULT);
	}

	//------
	// Free
	void FreePopUpGardenBG() {
		// Clearing alPopUp is the only release step for these sprites here; the fields are then
		// nulled so no stale reference remains.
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

	//------
	// Init
	void InitPopUpGardenTimeUp() {
		// This pop-up builds on the garden background rather than InitPopUpBG, so it must be freed
		// through FreePopUpGardenTimeUp.
		InitPopUpGardenBG();
		PopUpGardenTextTimeUp = SM.CreateSpriteFromAtlas("PopUpGardenTextTimeUp", alPopUp, dspPopUpBG.transform, 1, 0, 0);
		// 72*2.0f gives y 144 before HILOMULT.
		PopUpGardenTextTimeUp.SetPosVec(new Vector3(0, 72*2.0f)*HILOMULT);

		dgbPopUpBtnRetry = CreateGameButton("PopUpBtnRetry", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(0,-116)*HILOMULT);
		dgbPopUpBtnRetry.Breathe();

		dgbPopUpBtnSkipGarden = CreateGameButton("PopUpBtnSkipGarden", "ButtonRed", alPopUp, dspPopUpBG.transform, new Vector3(0,-266)*HILOMULT);
		dgbPopUpBtnSkipGarden.Breathe();
		// The skip button is disabled once nextlevel is past the last level of the current garden;
		// if LEVELSPERSTAGE were 10 with curgarden 2, nextlevel 21 disables it and 20 leaves it
		// enabled.
		if(nextlevel>curgarden*LEVELSPERSTAGE) {
			dgbPopUpBtnSkipGarden.Disable();
		}
	}

	void FreePopUpGardenTimeUp() {
		// The background list is cleared first; the two game buttons are then freed through their
		// own Free calls.
		FreePopUpGardenBG();
			PopUpGardenTextTimeUp = null;
		dgbPopUpBtnRetry.Free();
		dgbPopUpBtnRetry = null;
		dgbPopUpBtnSkipGarden.Free();
		dgbPopUpBtnSkipGarden = null;
	}

	//------
	// How to Play
	void InitPopUpHTP() {
		InitPopUpBG();
		// Bar and arrows are placed before InitHTPPage so the page content is built on a finished
		// frame; callers set htpcurpage before calling this.
		dspPopUpHTPBar = SM.CreateSpriteFromAtlas("PopUpHTPBar", alPopUp, dspPopUpBG.transform, 1, 0, 0);
		dspPopUpHTPBar.SetMasterScale(SCALEONE*1.33f);
		dspPopUpHTPBar.SetPosVec(new Vector3(-5, 397)*HILOMULT);


		dspHTPArrowLeft = SM.CreateSpriteFromAtlas("HTPArrowLeft", alPopUp, dspPopUpBG.transform, 1, 0, 0);
		dspHTPArrowLeft.SetPosVec(new Vector3(-312, -450)*HILOMULT);

		dspHTPArrowRight = SM.CreateSpriteFromAtlas("HTPArrowRight", alPopUp, dspPopUpBG.transform, 1, 0, 0);
		dspHTPArrowRight.SetPosVec(new Vector3(312, -450)*HILOMULT);

		InitHTPPage();
	}

	void FreePopUpHTP() {
		FreePopUpBG();
		dspPopUpHTPBar = null;
		dspHTPArrowLeft = null; 
		dspHTPArrowRight = null;
	}

	//------
	// Shared
	void PopUpSlideIn(bool fb=false) {	// fb means show the fb btn
		// The panel's target is the origin unless fb is set, in which case it stops at
		// POPUPPOSWITHFB.
		Vector3 pos = Vector3.zero;
		if(fb) {
			pos = POPUPPOSWITHFB;
		}

		dspPopUpBlack.Enable();
		// The overlay fades from 0 to 0.5 over 0.2 s; PopUpSlideOut reverses this and uses
		// SAEB_DISABLE so the overlay is switched off at the end.
		dspPopUpBlack.Fade(0, 0.5f, 0.2f, ENUM.SAEB.SAEB_STOP);
		// The move starts from the current local position, so a slide begun mid-animation
		// continues from wherever the panel is.
		dspPopUpBG.MoveListSet(CreateOscillateInListV(dspPopUpBG.transform.localPosition, pos, 0.2f));
		dspPopUpBG.MoveListExecute(ENUM.SAEB.SAEB_STOP);
	}

	void PopUpSlideOut() {
		dspPopUpBlack.Fade(0.5f, 0.0f, 0.2f, ENUM.SAEB.SAEB_DISABLE);
		// The slide-out starts from the current position and ends back at POPUPPOSBELOW, where
		// PopUpSlideIn expects the panel to be.
		dspPopUpBG.MoveListSet(CreateSlideOutListV(dspPopUpBG.transform.localPosition, POPUPPOSBELOW, 0.2f));
		dspPopUpBG.MoveListExecute(ENUM.SAEB.SAEB_STOP);
	}

	//-------
	// Messageboard
	void ShowMessageBoard(int msg) {
		// Only MSG_LEVELCOMPLETE builds anything; any other value leaves the board fields
		// untouched.
		if(msg==MSG_LEVELCOMPLETE)
		{
			DefaultMaterial = matSpriteAction;
			dspMsgBoard = SM.CreateSpriteFromAtlas("MessageBoard", alMsg, AnchorCenterScaled.transform, 1, 0, 0);
			// The board starts at MSGPOSABOVE and oscillates into the origin with a 0.3 timebase;
			// the text is a child, so it travels with it.
			dspMsgBoard.SetPosVec(MSGPOSABOVE);

			dspMsgText = SM.CreateSpriteFromAtlas("MessageTextLevelCompleted", alMsg, dspMsgBoard.transform, 1, 0, 0);
			dspMsgText.SetMasterScale(SCALEONE*1.33f);
			
			dspMsgBoard.MoveListSet(CreateOscillateInListV(dspMsgBoard.transform.localPosition, Vector3.zero, 0.3f));
			dspMsgBoard.MoveListExecute(ENUM.SAEB.SAEB_STOP);
		}
	}

	void FreeMessageBoard() {
		alMsg.Clear();
			dspMsgBoard = null;
			dspMsgText = null;
	}

	//------------
	// Move Lists
	List<DKSprite.MSWP> CreateOscillateInListV(Vector3 start, Vector3 end, float timebase=0.3f) {
		// The first waypoint holds at start for BTNJUMPPARTDUR, then overshoots by rng/15, swings
		// back by rng/30, over again by rng/60, and settles. From (0,-600) to 0: rng is 600, so
		// the waypoints are 40, -20, 10, 0, taking timebase, then three half-timebases.
		Vector3 rng = end-start;
		List<DKSprite.MSWP> MWPL = new List<DKSprite.MSWP>();
		MWPL.Add(new DKSprite.MSWP(start, BTNJUMPPARTDUR));
		MWPL.Add(new DKSprite.MSWP(end+(rng/15), timebase));
		MWPL.Add(new DKSprite.MSWP(end-(rng/30), timebase/2));
		MWPL.Add(new DKSprite.MSWP(end+(rng/60), timebase/2));
		MWPL.Add(new DKSprite.MSWP(end, timebase/2));

		return MWPL;
	}

	/// <summary>
	/// Five equal steps of totaltime/5 cover 50%, 75%, 88%, 94% and 100% of the range, so each step
	/// covers less distance; with 0.5 s each step lasts 0.1 s.
	/// </summary>
	List<DKSprite.MSWP> CreateEaseInListV(Vector3 start, Vector3 end, float totaltime=0.5f) {
		Vector3 rng = end-start;
		List<DKSprite.MSWP> MWPL = new List<DKSprite.MSWP>();
		MWPL.Add(new DKSprite.MSWP(start+(rng*0.5f), totaltime/5));
		MWPL.Add(new DKSprite.MSWP(start+(rng*0.75f), totaltime/5));
		MWPL.Add(new DKSprite.MSWP(start+(rng*0.88f), totaltime/5));
		MWPL.Add(new DKSprite.MSWP(start+(rng*0.94f), totaltime/5));
		MWPL.Add(new DKSprite.MSWP(end, totaltime/5));
		return MWPL;
	}

	/// <summary>
	/// It first backs off opposite to the travel by rng/12 over timebase/2, then runs to end over
	/// timebase. From 0 to -900 with 0.2: it goes to +75 in 0.1 s, then to -900 in 0.2 s.
	/// </summary>
	List<DKSprite.MSWP> CreateSlideOutListV(Vector3 start, Vector3 end, float timebase=0.2f) {
		Vector3 rng = end-start;
		List<DKSprite.MSWP> MWPL = new List<DKSprite.MSWP>();
		MWPL.Add(new DKSprite.MSWP(start-(rng/12), timebase/2));
		MWPL.Add(new DKSprite.MSWP(end, timebase));
		return MWPL;
	}
	#endregion

	#region "INTERFACE LOGIC"
	public void AddScore(int points) {
		// Score and the displayed nScore are updated together; UpdateScoreBar may award a star as
		// a side effect.
		Score += points;
		nScore.Value = Score;
		UpdateScoreBar();
	}
	
	/// <summary>
	/// The bar is piecewise linear: 0 to StarScore[0] maps to 0 to STAR1SCOREBARSCALE, [0] to [1]
	/// maps to STAR1 to STAR2, and [1] to [2] maps to STAR2 to 1. With stars {1000,2000,3000},
	/// STAR1 0.3, STAR2 0.6 and one star, a score of 1500 gives 0.3+500/1000*0.3=0.45. At most one
	/// star is awarded per call.
	/// </summary>
	public void UpdateScoreBar() {
		float scale=1;

		if(curlevelstars<1) {
			if(Score >= Levels[curlevel].StarScore[0]) {
				sfx.Play((int)ENUM.SFX.SFX_SHOWSTAR, false, sfxvol);
				curlevelstars++;
				ShowInterfaceStar(1);
				scale = STAR1SCOREBARSCALE+((float)Score-Levels[curlevel].StarScore[0])/(Levels[curlevel].StarScore[1]-Levels[curlevel].StarScore[0]) * (STAR2SCOREBARSCALE-STAR1SCOREBARSCALE);
			}
			else {
				scale = (float)Score/Levels[curlevel].StarScore[0] * STAR1SCOREBARSCALE;
			}
		}
		else
		if(curlevelstars<2) {
			if(Score >= Levels[curlevel].StarScore[1]) {
				sfx.Play((int)ENUM.SFX.SFX_SHOWSTAR, false, sfxvol);
				curlevelstars++;
				ShowInterfaceStar(2);
				scale = STAR2SCOREBARSCALE+((float)Score-Levels[curlevel].StarScore[1])/(Levels[curlevel].StarScore[2]-Levels[curlevel].StarScore[1]) * (1.0f-STAR2SCOREBARSCALE);
			}
			else {
				scale = STAR1SCOREBARSCALE+((float)Score-Levels[curlevel].StarScore[0])/(Levels[curlevel].StarScore[1]-Levels[curlevel].StarScore[0]) * (STAR2SCOREBARSCALE-STAR1SCOREBARSCALE);
			}
		}
		else
		if(curlevelstars<3) {
			if(Score >= Levels[curlevel].StarScore[2]) {
				sfx.Play((int)ENUM.SFX.SFX_SHOWSTAR, false, sfxvol);
				curlevelstars++;
				ShowInterfaceStar(3);
				scale = 1;
			}
			else {
				scale = STAR2SCOREBARSCALE+((float)Score-Levels[curlevel].StarScore[1])/(Levels[curlevel].StarScore[2]-Levels[curlevel].StarScore[1]) * (1.0f-STAR2SCOREBARSCALE);
			}
		}
		// The scale is clamped to 0..1 before it is multiplied by SCOREBARW; with three stars no
		// branch runs and it stays 1.
		scale = Mathf.Clamp01(scale);
		dspScoreBar.SetScale(new Vector3(scale*SCOREBARW, 1));
	}

	public void UpdateFlyingScores() {
		// All numbers share one velocity, and arrival is judged by distance travelled from
		// flyingscoresrc, not by closeness to the destination.
		float totaldist = (flyingscoredst-flyingscoresrc).magnitude;
		foreach(DKNumber num in flyingscores) {
			num.gameObject.transform.position += flyingscoresvelocity*dt;
			float dist = (num.gameObject.transform.position-flyingscoresrc).magnitude;
			if(dist>=totaldist) {
				AddScore(num.Value);
				// Arrivals are queued in killlistnum because removing from flyingscores inside its
				// own foreach would break the enumeration.
				killlistnum.Add(num);
			}
			else {
				// The alpha ramps up over the first 20% of the path and down over the last 20%;
				// val 0.1 gives 0.5, and val 0.9 gives 0.5.
				float val= dist/totaldist;
				if(val<0.2f) {
					num.SetAlpha(val/0.2f);
				}
				else if(val>0.8f) {
					num.SetAlpha((1-val)/0.2f);
				}
				else {
					num.SetAlpha(1);
				}

				// Clamp(val, 0.2, val) is simply max(val, 0.2): val 0.1 scales to 0.2, and 0.5
				// stays 0.5.
				num.SetScale(SCALEONE*Mathf.Clamp(val, 0.2f, val));
			}	 
		}
		foreach(DKNumber num in killlistnum) {
			num.Destroy(true);
			flyingscores.Remove(num);
		}
		killlistnum.Clear();
	}

	public void ShowInterfaceStar(int star) {
		// star is 1-based (1 to 3) and indexes dspInterfaceStars at star-1.
		dspInterfaceStars[star-1].Enable();
		
		// A temporary copy at the star's position grows to 4x while fading out over 0.7 s;
		// SAEB_DESTROY on the scale removes it when done.
		DKSprite dspup = SM.CreateSpriteFromAtlas("InterfaceUpStar", alInterface, dspInterfaceUp.transform, 1, 0, 0);
		dspup.SetPosVec(dspInterfaceStars[star-1].transform.localPosition);
		dspup.Scale(SCALEONE, SCALEONE*4.0f, 0.7f , ENUM.SAEB.SAEB_DESTROY);
		dspup.Fade(1,0,0.7f , ENUM.SAEB.SAEB_STOP);
	}
	#endregion

	#region "FRAMEMOVE"
	/// <summary>
	/// Dispatches on the sub-state; an ss matching none of these does nothing this frame.
	/// </summary>
	void FrameMove_Playing() {

		if(ss==SS.SS_PLAYING_NORMAL) {
			FrameMove_Playing_Normal();
		}
		else if(ss==SS.SS_PLAYING_SWAPPING) {
			FrameMove_Playing_Swapping();
		}
		else if(ss==SS.SS_PLAYING_MATCHING) {
			FrameMove_Playing_Matching();
		}
		else if(ss==SS.SS_PLAYING_FEEDING) {
			FrameMove_Playing_Feeding();
		}
		else if(ss==SS.SS_PLAYING_WAITFORFLOWERSTOFLY) {
			FrameMove_Playing_WaitForFlowersToFly();
		}
		else if(ss==SS.SS_PLAYING_CHECKFORCOMPLETION) {
			FrameMove_Playing_CheckForCompletion();
		}
		else if(ss==SS.SS_PLAYING_REQFLOWERSDISAPPEARING) {
			FrameMove_Playing_ReqFlowersDisappearing();
		}
		else if(ss==SS.SS_PLAYING_MOVEDONE) {
			FrameMove_Playing_MoveDone();
		}
		else if(ss==SS.SS_PLAYING_LEVELFAILED) {
			FrameMove_Playing_LevelFailed();
		}
		else if(ss==SS.SS_PLAYING_NOMOREMOVES) {
			FrameMove_Playing_NoMoreMoves();
		}
		else if(ss==SS.SS_PLAYING_LEVELCOMPLETE) {
			FrameMove_Playing_LevelComplete();
		}
		else if(ss==SS.SS_PLAYING_POWERUP) {
			FrameMove_Playing_PowerUp();
		}
		else if(ss==SS.SS_PLAYING_PRELEVELPOPUP) {
			FrameMove_Playing_PreLevelPopUp();
		}
		else if(ss==SS.SS_PLAYING_PREGARDENPOPUP) {
			FrameMove_Playing_PreGardenPopUp();
		}
		else if(ss==SS.SS_HTPPOPUP) {		// Htp popup stops all other splayings on top of its own scene
			FrameMove_Playing_HTP();
		}
	}

	void FrameMove_Map() {
		if(ss==SS.SS_MAP_NORMAL) {
			FrameMove_Map_Normal();
		}
	}
	void FrameMove_Map_Normal() {
		//---------
		// Phase 0
		if(phase==0) {
			// Phase 0 only advances, so input is first read on the following frame.
			phase++;
		}
		//---------
		// Phase 1
		else if(phase==1) {			// NORMAL
			dspMMBtnSettings.Enable();

			bool settingspressed = false;
			if(lmbpressed) {
				if(MPointerInSprite(dspMMBtnSettings)) {
					settingspressed = true;
				}


				// Any press cancels inertia and border easing before the hit tests run.
				mapinertia = false;
				mapbordermove = false;
				int level=-1;
				bool movemap=false;
				// Level badges are indexed 1 to NUMLEVELS and the first hit wins; gardens are
				// tested only when no badge is hit.
				for(int l=1; l<=NUMLEVELS; l++) {
					if(MPointerInSprite(dspMapLevels[l])) {
						level = l;
						break;
					}
				}
				if(level>0) {
					// Levels up to nextlevel open the pre-level pop-up with return phase 1; a
					// locked badge acts like empty space and starts a drag.
					if(level<=nextlevel) {
						sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
						dspMMBtnSettings.Disable();
						curlevel = level;
						prelevelnextgs = gs;
						prelevelnextss = ss;
						prelevelnextphase = 1;
						gs = GS.GS_PLAYING;
						ss = SS.SS_PLAYING_PRELEVELPOPUP;
						phase = 0;
					}
					else {
						movemap = true;
					}
				}
				else {
					int st=-1;
					for(int s=1; s<=NUMSTAGES; s++) {
						if(MPointerInSprite(dspMapGardens[s])) {
							st = s;
							break;
						}
					}
					if(st>0) {
						if(st<=nextgarden) {
							sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
							dspMMBtnSettings.Disable();
							curgarden = st;
							pregardennextgs = gs;
							pregardennextss = ss;
							pregardennextphase = 1;
							gs = GS.GS_PLAYING;
							ss = SS.SS_PLAYING_PREGARDENPOPUP;
							phase = 0;
						}
						else {
							movemap = true;
						}
					}
					else {
						movemap = true;
					}
				}

				if(movemap) {		// If pressed on nothing move to map
					// Both drag marks start at the pointer so the first phase-2 frame measures
					// zero movement.
					MapDragLastY = MapDragStartY = mposw.y;
					MapDragDur = dt;
					phase++;
				}
			}
			if(Input.GetKeyDown(KeyCode.Escape)) {
				settingspressed = true;
			}

			if(settingspressed) {	// Settings button pressed
				sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
				dspMMBtnSettings.ScaleListSet(BTNJUMPLIST);
				dspMMBtnSettings.ScaleListExecute(ENUM.SAEB.SAEB_STOP);
				InitPopUpMapSettings();
				PopUpSlideIn();
				dspMMBtnSettings.Fade(1, 0, 0.5f, ENUM.SAEB.SAEB_STOP);
				phase = 40;
			}

			//-------------------
			// Map movement (cont)
			if(mapinertia) {
				// The map integrates speed, stops at either bound, and loses speed to
				// MapDragAcceleration until MapInertiaTimer runs out.
				MapY += MapDragSpeed*dt;
				if(MapY<=MapMinY) {
					MapY = MapMinY;
					mapinertia = false;
				}
				else if(MapY>=MapMaxY) {
					MapY = MapMaxY;
					mapinertia = false;
				}

				AnchorMap.transform.localPosition = new Vector3(0, MapY);

				MapDragSpeed += MapDragAcceleration*dt;
				MapInertiaTimer -= dt;
				if(MapInertiaTimer<=0) {
					mapinertia=false;
				}
				
				// Once inertia ends within MAPBORDER of an edge, a border move pushes the map out
				// of that margin: positive speed near MapMinY, negative near MapMaxY.
				if(!mapinertia) {	// New section for when we're near a border
					if(MapY < MapMinY+MAPBORDER) {
						MapDragSpeed = MAPBORDERSPEED;
						mapbordermove = true;
					}
					else if(MapY > MapMaxY-MAPBORDER) {
						MapDragSpeed =-MAPBORDERSPEED;
						mapbordermove = true;
					}
				}
			}
			else if(mapbordermove) {
				
				// The speed eases toward MAPBORDERSPEED*0.4 while keeping its sign. The
				// stop test below relies on that sign to know which margin is being left.
				MapDragSpeed = Mathf.Sign(MapDragSpeed)*Mathf.Lerp(Mathf.Abs( MapDragSpeed ), MAPBORDERSPEED*0.4f, dt*10);
				MapY +=  MapDragSpeed*dt;
								
				// The move ends exactly on the margin line, MapMinY+MAPBORDER or
				// MapMaxY-MAPBORDER.
				if(MapDragSpeed>0) {
					if(MapY>=MapMinY+MAPBORDER) {
						MapY = MapMinY+MAPBORDER;
						MapDragSpeed = 0;
						mapbordermove = false;
					}
				}
				else {
					if(MapY<=MapMaxY-MAPBORDER) {
						MapY = MapMaxY-MAPBORDER;
						MapDragSpeed = 0;
						mapbordermove = false;
					}
				}
				AnchorMap.transform.localPosition = new Vector3(0, MapY);
			}
		}
		//---------
		// Phase 2
		else if(phase==2) {			// LButton HELD DOWN
			if(lmbreleased) {
				mapinertia = true;
				// The speed comes from the last frame's movement only: moving 12 units in a dt of
				// 0.02 gives 600 per second, which is then clamped.
				MapDragSpeed = (MapDragLastY-MapDragStartY) * (1/MapDragDur);		// Find Speed
				MapDragSpeed = Mathf.Clamp(MapDragSpeed, -MAPDRAGMAXSPEED*HILOMULT, MAPDRAGMAXSPEED*HILOMULT);		// Clamp speed to max
				// This acceleration brings the speed to zero exactly when MapInertiaTimer reaches
				// zero: speed - speed/MAPDRAGSTOPDUR*MAPDRAGSTOPDUR = 0.
				MapDragAcceleration = -MapDragSpeed*(1/MAPDRAGSTOPDUR);
				MapInertiaTimer = MAPDRAGSTOPDUR;
				phase = 1;
			}
			else {
				float mposdif = mposw.y - MapDragLastY;

				// While dragging, the map follows the pointer delta and is clamped to the full
				// range; the MAPBORDER margin only applies after release.
				MapY += mposdif;
				if(MapY<MapMinY) {
					MapY = MapMinY;
				}
				else if(MapY>MapMaxY) {
					MapY = MapMaxY;
				}

				AnchorMap.transform.localPosition = new Vector3(0, MapY);

				MapDragStartY = MapDragLastY;
				MapDragLastY = mposw.y;
				MapDragDur = dt;
			}
		}
		//---------
		// Phase 30
		else if(phase==30) {		// Level RButton Pressed, MapAvatar move to level
			// Phases 30 to 34 wait 0.9 s, move the avatar over 1.2 s, wait until it stops, show
			// the unlock effect, pause 1.5 s, then continue.
			gptimer = 0.9f;
			phase++;
		}
		//---------
		// Phase 31
		else if(phase==31) {		// Timer
			gptimer-=dt;
			if(gptimer<=0) {
				dspMapPointer.Disable(); 
				dspMapAvatar.Move(MapMoveAvatarSrc, MapMoveAvatarDest, 1.2f, ENUM.SAEB.SAEB_STOP);
				phase++;
			}
		}
		//---------
		// Phase 32
		else if(phase==32) {		// Avatar Move to Level
			if(!dspMapAvatar.m_Moving) {
				gptimer = 0.3f;
				phase++;
			}
		}
		//---------
		// Phase 33
		else if(phase==33) {		// UnLock Level Animation
			dspMapPointer.Enable(); 
			sfx.Play((int)ENUM.SFX.SFX_POP, false, sfxvol);

			if(MapMoveAvatarToLevel) {
				bool ok = true;
				// The level unlock visuals are skipped when the game is not unlocked and nextlevel
				// is past lastfreelevel; the pause and phase advance still happen.
				if(!unlocked && nextlevel > lastfreelevel)
					ok = false;
				if(ok) {
				dspMapLevels[nextlevel].SetSprite("MapBadgeOn");
				dspMapPointer.SetPosVec(dspMapLevels[nextlevel].transform.localPosition);
				nMapLevels[nextlevel].Enable();
				nMapLevels[nextlevel].Jump();

				ParticleSystem blast = InstantiateMapBlast(matParticles_Twinkle, dspMapAvatar.transform.position-MAPAVATAROFFSET, false);

				blast.Play();
				// The particle object is destroyed after duration plus startLifetime, so the last
				// particles finish before removal.
				Destroy(blast.gameObject, blast.duration + blast.startLifetime);
				}
			}
			else {
				// Has to be a garden level for this to happen
				dspMapGardens[nextgarden].SetSprite("MapBadgeGardenOn");
				dspMapPointer.SetPosVec(dspMapGardens[nextgarden].transform.localPosition);

				ParticleSystem blastcircle = InstantiateMapBlast(matParticles_Twinkle, dspMapAvatar.transform.position-MAPAVATAROFFSET, false);
				blastcircle.Play();
				Destroy(blastcircle.gameObject, blastcircle.duration + blastcircle.startLifetime);
			}

			gptimer = 1.5f;
			phase++;
		}
		//---------
		// Phase 34
		else if(phase==34) {
			gptimer-=dt;
			if(gptimer<=0) {
				// After the pause, control opens the next level's pop-up, returns to the normal
				// map phase, or opens the garden pop-up.
				if(MapMoveAvatarToLevel) {
					if(continuetonextlevel) {
						curlevel = nextlevel;
						prelevelnextgs = gs;
						prelevelnextss = ss;
						prelevelnextphase = 1;
						gs = GS.GS_PLAYING;
						ss = SS.SS_PLAYING_PRELEVELPOPUP;
						phase = 0;
					}
					else {
						phase = 1;
					}
				}
				else {
					curgarden = nextgarden;
					pregardennextgs = gs;
					pregardennextss = ss;
					pregardennextphase = 1;
					gs = GS.GS_PLAYING;
					ss = SS.SS_PLAYING_PREGARDENPOPUP;
					phase = 0;
				}
			}

		}
		//---------
		// Phase 40
		else if(phase==40) {		// PopUpSlideIn
			// Phases 40 to 42 wait for the slide-in, handle the settings buttons, then wait for
			// the slide-out before freeing the pop-up.
			if(!dspPopUpBG.m_Moving) {
				phase++;
			}
		}	
		//---------
		// Phase 41
		else if(phase==41) {		// In MMPopup
			if(lmbpressed) {
				if(MPointerInSprite(dspPopUpBtnClose)) {		// Close PopUp
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					PopUpSlideOut();
					dspMMBtnSettings.Fade(0, 1, 0.3f, ENUM.SAEB.SAEB_STOP);
					phase++;	// Back to Lvl 1 <> 2 (normal)
				}
				else if(MPointerInSprite(dspPopUpBtnMusic)) {	// Music Btn
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					// Music and ambience always share one volume, and every toggle is saved at
					// once.
					if(musicon) {
						musicon = false;
						dspPopUpMusicOff.Enable();
						musvol = 0;
						mus.Volume = 0;
						mus.SetVolumeAll(musvol);
						amb.Volume = musvol;
						amb.SetVolumeAll(musvol);
					}
					else {
						musicon = true;
						dspPopUpMusicOff.Disable();
						musvol = MUSICVOLUME;
						mus.Volume = MUSICVOLUME;
						mus.SetVolumeAll(musvol);
						amb.Volume = musvol;
						amb.SetVolumeAll(musvol);
					}
					SaveGame();
				}
				else if(MPointerInSprite(dspPopUpBtnSound)) {	// Sound Btn
					// The click is played before muting and after unmuting, so it can be heard
					// either way.
					if(sfxon) {
						sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
						sfxon = false;
						dspPopUpSoundOff.Enable();
						sfxvol = 0;
						sfx.SetVolumeAll(sfxvol);
					}
					else {
						sfxon = true;
						dspPopUpSoundOff.Disable();
						sfxvol = 1;
						sfx.SetVolumeAll(sfxvol);
						sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					}
					SaveGame();
				}
				else if(MPointerInGameButton(dgbPopUpBtnMainMenu)) {
					// Main menu frees the pop-up and map at once, with no slide-out.
					FreePopUpMapSettings();
					FreeMap();
					InitMainMenu();
				}
				else if(MPointerInGameButton(dgbPopUpBtnHTP)) {
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					// Phase 50 waits for the settings panel to stop, frees it, builds How to Play
					// at page 0 and slides it in.
					PopUpSlideOut();
					phase = 50;
				}
			}
		}
		//---------
		// Phase 42
		else if(phase==42) {		// PopUpSlideOut
			if(!dspPopUpBG.m_Moving) {
				FreePopUpMapSettings();
				phase = 1;
			}
		}
		//---------
		// Phase 50
		else if(phase==50) {	// Wait to finish sliding
			if(!dspPopUpBG.m_Moving) {
				FreePopUpMapSettings();

				htpcurpage = 0;
				InitPopUpHTP();
				
				PopUpSlideIn();
				phase++;
			}
		}
		//---------
		// Phase 51
		else if(phase==51) {	// Wait to finish sliding
			if(!dspPopUpBG.m_Moving) {
				htpnextgs = gs;
				htpnextss = ss;
				htpnextphase = 52;
				gs = GS.GS_PLAYING;
				ss = SS.SS_HTPPOPUP;
				// Play state SS_HTPPOPUP takes over, with its phase set to htpcurpage (0, set in
				// phase 50) and return phase 52.
				phase = htpcurpage;
			}
		}

		//---------
		// Phase 52
		else if(phase==52) {

			// The settings button was faded out when the pop-up opened, so it is faded back in on
			// return.
			dspMMBtnSettings.Fade(0, 1, 0.3f, ENUM.SAEB.SAEB_STOP);
			phase = 1;
		}
	}
	#endregion
}
