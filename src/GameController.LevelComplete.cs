/*
 * Runs three phase-numbered state machines on the shared phase field: a pre-garden popup, the
 * level-complete sequence and a how-to-play pager. Each call checks the current phase, does that
 * step's work and usually moves phase on, often after waiting on gptimer (counted down by dt) or
 * for the popup background or message board to stop moving. The pre-garden popup can hand off to
 * the how-to-play popup by storing gs, ss and a restart phase in htpnextgs, htpnextss and
 * htpnextphase, which the how-to-play exit restores. The level-complete sequence turns leftover
 * moves into score, tallies flowers into stars, records best results, unlocks progress, saves,
 * then replays the level or exits to the map.
 */
using UnityEngine;
using System.Collections.Generic;
using static ENUM;

public partial class GameController : MonoBehaviour
{
	//////////////////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////////////////

	void FrameMove_Playing_PreGardenPopUp()
	{
		// The first time through, htpshown[10] is false, so how-to-play page 10 is shown instead
		// of the pre-garden popup.
		if (phase == 0)
		{
			if (!htpshown[10])
			{
				// The flag is set and saved before the page opens, so the page is not shown again
				// after a restart.
				htpshown[10] = true;
				SaveGame();
				htpcurpage = 10;
				InitPopUpHTP();
				PopUpSlideIn(false);
				phase = 101;
			}
			else
			{
				InitPopUpPreGarden();
				PopUpSlideIn(true);
				// Phase 1 then waits for the slide-in to finish before input is accepted in phase
				// 2.
				phase++;
			}
		}
		else if (phase == 1)
		{
			if (!dspPopUpBG.m_Moving)
			{
				phase++;
			}
		}
		else if (phase == 2)
		{
			// Close is tested before Play, so a press inside both counts as Close.
			if (lmbpressed)
			{
				//CLOSE
				if (MPointerInSprite(dspPopUpBtnClose))
				{
					sfx.Play((int)SFX.SFX_CLOSEPOPUP, false, sfxvol);
					
					PopUpSlideOut();
					phase++;
				}
				//PLAY
				else if (MPointerInGameButton(dgbPopUpBtnPlay))
				{
					sfx.Play((int)SFX.SFX_CLOSEPOPUP, false, sfxvol);
					
					// Play jumps straight to phase 5 without sliding the popup out; phase 5 frees
					// it directly.
					phase = 5;
				}
			}
		}
		else if (phase == 3)
		{
			if (!dspPopUpBG.m_Moving)
			{
				FreePopUpPreGarden();
				
				// Closing restores the state, substate and phase held in pregardennextgs,
				// pregardennextss and pregardennextphase.
				gs = pregardennextgs;
				ss = pregardennextss;
				phase = pregardennextphase;
			}
		}
		else if (phase == 5)									//PLAY
		{
			FreePopUpPreGarden();
			
			// Whatever screen is underneath is freed first: the map when returning to it,
			// otherwise the current garden. GardenInit then builds the garden with editing off.
			if (pregardennextgs == GS.GS_MAP)
			{
				FreeMap();
			}
			else
			{
				GardenFree();
			}
			
			gardenedit = false;
			GardenInit();
		}
		else if (phase == 101)
		{
			if (!dspPopUpBG.m_Moving)
			{
				// The how-to-play exit returns here with phase 0. Because htpshown[10] is now
				// true, phase 0 then opens the pre-garden popup.
				htpnextgs = gs;
				htpnextss = ss;
				htpnextphase = 0;
				gs = GS.GS_PLAYING;
				ss = SS.SS_HTPPOPUP;
				phase = 0;
			}
		}
	}
	
	/// <summary>
	/// Plays the level-complete sequence from board, to bonus count, to flower/star tally, to
	/// choice. Skips, ad waits and exit choices come from PULCInput and the pulc flags.
	/// </summary>
	void FrameMove_Playing_LevelComplete()
	{
		int m;
		
		if (phase == 0)
		{
			amb.FadeOut(curamb, MUSFADEDUR);
			// 0.8 s pause before the level-complete board appears.
			gptimer = 0.8f;
			phase++;
		}
		else if (phase == 1)
		{
			gptimer -= dt;
			if (gptimer <= 0.0f)
			{
				sfx.Play((int)SFX.SFX_POP, false, sfxvol / 2f);
				sfx.Play((int)SFX.SFX_CLICK, false, sfxvol);
				ShowMessageBoard(MSG_LEVELCOMPLETE);
				alBoard.Fade(1f, 0.0f, 0.3f);
				alFlowers.Fade(1f, 0.0f, 0.3f);
				// The greenhouse layer fades from GREENHOUSEALPHA rather than 1, matching its
				// normal opacity.
				alGreenhouses.Fade(GREENHOUSEALPHA, 0.0f, 0.3f);
				alPluses.Fade(1f, 0.0f, 0.3f);
				alBugs.Fade(1f, 0.0f, 0.3f);
				phase++;
			}
		}
		else if (phase == 2)
		{
			//wait for message to die down
			if (!dspMsgBoard.m_Moving)
			{
				// The result popup is built while the board is showing. The board stays for 2 s,
				// or until it is clicked.
				InitPopUpLevelComplete();
				gptimer = 2.0f;
				phase++;
			}
		}
		else if (phase == 3)
		{
			gptimer -= dt;
			if (gptimer <= 0.0f || (lmbpressed && MPointerInSprite(dspMsgBoard)))
			{
				sfx.Play((int)SFX.SFX_CLICK, false, sfxvol);
				
				sfx.FadeOut((int)SFX.SFX_POP, 0.5f);
				dspMsgBoard.MoveListSet(CreateSlideOutListV(dspMsgBoard.transform.localPosition, 
																MSGPOSABOVE, 0.25f));
				dspMsgBoard.MoveListExecute();
				
				gptimer = 0.5f;
				phase++;
			}
		}
		else if (phase == 4)
		{
			gptimer -= dt;
			if (gptimer <= 0.0f)
			{
				// With no moves left, phase 5 (the bonus count) is skipped.
				if (MovesLeft == 0)
				{
					phase+=2;
				}
				else
				{
					sfx.Play((int)SFX.SFX_COUNTDOWNFLOWERS, false, sfxvol);
					
					flyingscores = new List<DKNumber>();
					flyingscoresrc = nMovesLeft.transform.position;
					// The target is 50 units left of the score display. The velocity is a fixed
					// 500 units per second, scaled by HILOMULT, toward it.
					flyingscoredst = nScore.transform.position + new Vector3(-50f, 0f) * HILOMULT;
					flyingscoresvelocity = (flyingscoredst - flyingscoresrc).normalized * (500f * HILOMULT);
					
					ParticleSystem psClone = InstantiateBlastRadial(matParticles_Twinkle, flyingscoresrc, true);
					psClone.startSize = 50 * HILOMULT;
					psClone.startSpeed = 200 * HILOMULT;
					
					phase++;
				}
			}
		}
		else if (phase == 5)
		{
			UpdateFlyingScores();
			
			gptimer -= dt;
			if (gptimer <= 0.0f)
			{
				// One flying number is spawned every 0.2 s while nMovesLeft is above zero. For
				// example, 3 moves left gives three numbers over about 0.6 s. After that, the
				// phase waits until flyingscores is empty.
				if (nMovesLeft.Value > 0)
				{
					DKNumber nFlyingScore = CreateNumber(5, "Digit_Needed_", alInterface, flyingscoresrc, SCORE_MOVELEFT, null, -0.5f);
					nFlyingScore.name = "nFlyingScore";
					nFlyingScore.SetAlpha(0f);
					flyingscores.Add(nFlyingScore);
					
					nMovesLeft.Value--;
					
					gptimer = 0.2f;
				}
				else
				{
					if (flyingscores.Count == 0)
					{
						sfx.Stop((int)SFX.SFX_COUNTDOWNFLOWERS);
						
						gptimer = 0.5f;
						phase++;
					}
				}
			}
		}
		else if (phase == 6)
		{
			gptimer -= dt;
			if (gptimer <= 0.0f)
			{
				// The top interface slides up 202 units and the bottom anchor slides down 1, both
				// over 0.4 s.
				dspInterfaceUp.MoveListSet(CreateSlideOutListV(dspInterfaceUp.transform.localPosition, 
																new Vector3(0f, 202f) * HILOMULT, 0.4f));
				dspInterfaceUp.MoveListExecute();
				
				dspInterfaceDownAnchor.MoveListSet(CreateSlideOutListV(dspInterfaceDownAnchor.transform.localPosition, 
																new Vector3(0f, -1f), 0.4f));
				dspInterfaceDownAnchor.MoveListExecute();
				
				gptimer = 0.50f;
				phase++;
			}
		}
		else if (phase == 7)
		{
			gptimer -= dt;
			if (gptimer <= 0.0f)
			{
				PopUpSlideIn(true);
				phase++;
			}
		}
		else if (phase == 8)
		{
			if (!dspPopUpBG.m_Moving && !dspMsgBoard.m_Moving)
			{
				FreeMessageBoard();
				
				// m is the total of regular flowers collected. flowersperstar uses integer
				// division; for example, 10 flowers and 3 stars give 3, so stars light after the
				// 3rd, 6th and 9th flower. When curlevelstars is 0, both star counters keep their
				// previous values.
				m = 0;
				for (int i = 0; i < REGULARFLOWERS; i++)
				{
					m += CollectedFlowers[i];
				}
				
				if (curlevelstars > 0)
				{
					flowersperstar = m / curlevelstars;
					flowerstonextstar = flowersperstar;
				}
				countflower = 0;
				countstar = 0;
				pointsperflower = 0;
				// Score per flower, rounded; for example, Score 1000 with m 10 gives 100.
				if (m > 0) pointsperflower = (int)Mathf.Floor((Score / m) + 0.5f);
				
				gptimer = 0.80f;
				phase++;
			}
		}
		else if (phase == 9)
		{
			PULCInput();
			if (pulcskipping)
			{
				// Mathf.Max keeps the best stars and score ever reached on this level.
				levelstars[curlevel] = Mathf.Max(levelstars[curlevel], curlevelstars);
				levelscores[curlevel] = Mathf.Max(levelscores[curlevel], Score);
				phase+=2;
			}
			else
			{
				gptimer -= dt;
				if (gptimer <= 0.0f)
				{
					sfx.Play((int)SFX.SFX_COUNTDOWNFLOWERS, false, sfxvol);
					phase++;
				}
			}
		}
		else if (phase == 10)
		{
			// Phase 10 counts down one flower unit each 0.015 s. countflower walks the flower
			// types, and countstar tracks the next star slot.
			PULCInput();
			if (pulcskipping)
			{
				sfx.Stop((int)SFX.SFX_COUNTDOWNFLOWERS);
				levelstars[curlevel] = Mathf.Max(levelstars[curlevel], curlevelstars);
				levelscores[curlevel] = Mathf.Max(levelscores[curlevel], Score);
				phase++;
			}
			else
			{
				gptimer -= dt;
				if (gptimer <= 0.0f)
				{
					//FINISHED
					if (countflower == REGULARFLOWERS)
					{
						levelstars[curlevel] = Mathf.Max(levelstars[curlevel], curlevelstars);
						levelscores[curlevel] = Mathf.Max(levelscores[curlevel], Score);
						
						for (int i = 0; i < REGULARFLOWERS; i++)
						{
							if (dspPopUpCollected[i] != null)
							{
								// When the tally ends, the collected-flower icons glide to y = 41
								// scaled by HILOMULT over 1 s.
								dspPopUpCollected[i].Move(dspPopUpCollected[i].transform.localPosition, 
														new Vector3(dspPopUpCollected[i].transform.localPosition.x, 
														41f * HILOMULT), 
														1f);
							}
						}
						
						sfx.Stop((int)SFX.SFX_COUNTDOWNFLOWERS);
						amb.FadeIn(curamb, MUSFADEDUR);
						
						// Per-flower rounding need not add up to Score; for example, 1000 over 3
						// flowers gives 333 each, or 999. The exact value is therefore written at
						// the end.
						nPopUpScore.Value = Score;	//update final score, just to make sure
						
						phase++;
					}
					else if(Levels[curlevel].IncludeFlowers[countflower])
					{
						// An exhausted counter bounces to 1.2 scale and back, is disabled, and the
						// tally moves to the next type.
						if (nPopUpCollected[countflower].Value == 0)
						{
							dspPopUpCollected[countflower].ScaleListAdd(new Vector3(1.2f, 1.2f), BTNJUMPPARTDUR);
							dspPopUpCollected[countflower].ScaleListAdd(new Vector3(1f, 1f), BTNJUMPPARTDUR);
							dspPopUpCollected[countflower].ScaleListExecute();
							
							nPopUpCollected[countflower].Disable();
							countflower++;
						}
						else
						{
							nPopUpScore.Value = nPopUpScore.Value + pointsperflower;
							nPopUpCollected[countflower].Value--;
							
							//flying flower creation
							if ((nPopUpCollected[countflower].Value % 3) == 0)
							{
								string createtatlasname;
								DKSprite dspFlyingFlower;
								
								createtatlasname = "Flower" + countflower.ToString("00");
								dspFlyingFlower = SM.CreateSpriteFromAtlas(createtatlasname, alPopUp, dspPopUpBG.transform, (int)DEPTH.TOP);
								
								// The flying flower heads to the star slot countstar over 0.2 s
								// and is disabled on arrival.
								dspFlyingFlower.Move(dspPopUpCollected[countflower].transform.localPosition, 
													dspPopUpStarEmpty[countstar].transform.localPosition, 
													0.20f, SAEB.SAEB_DISABLE);
								dspFlyingFlower.Fade(0.8f, 0.2f, 0.2f);
								
								dspFlyingFlower.gameObject.AddComponent<CountDownFlower>();
							}
							
							// flowerstonextstar counts down the flowers still needed for the current
							// star and is reset to flowersperstar when a star lights.
							flowerstonextstar--;
							// Reaching zero lights star countstar, with a one-shot burst and a
							// lasting twinkle.
							if (flowerstonextstar == 0)
							{
								sfx.Play((int)SFX.SFX_SHOWSTAR, false, sfxvol);
								dspPopUpStar[countstar].Enable();
								dspPopUpStar[countstar].Fade(0f, 1f, 0.2f);
								
								//burst
								ParticleSystem psClone = (ParticleSystem)Object.Instantiate(refParticles_BlastRadial);
								psClone.renderer.sortingLayerID = (int)LAYER.INTERFACE;
								psClone.transform.position = dspPopUpStar[countstar].transform.position + new Vector3(0f, 0f, -99f);
								psClone.startSpeed *= HILOMULT;
								psClone.startSize *= HILOMULT;
								psClone.Play();
								// The burst is destroyed after its duration. The twinkle is kept
								// in psPopUpTwinkleStar.
								Object.Destroy(psClone.gameObject, psClone.duration);
								
								//twinkle
								psPopUpTwinkleStar[countstar] = (ParticleSystem)Object.Instantiate(refParticles_TwinkleStar);
								psPopUpTwinkleStar[countstar].renderer.sortingLayerID = (int)LAYER.INTERFACE;
								psPopUpTwinkleStar[countstar].transform.position = dspPopUpStar[countstar].transform.position + new Vector3(0f, 0f, -99f);
								psPopUpTwinkleStar[countstar].startSpeed *= HILOMULT;
								psPopUpTwinkleStar[countstar].startSize *= HILOMULT;
								psPopUpTwinkleStar[countstar].Play();
								
								countstar++;
								// Clamped so the star arrays are indexed only 0 to 2. Any further
								// star lights slot 2 again.
								if (countstar > 2) countstar = 2;
								flowerstonextstar = flowersperstar;
							}
							
							gptimer = 0.015f;
						}
					}
					else
					{
						countflower ++;
					}
				}
			}
		}
		else if (phase == 11)
		{
			// The old values let phase 15 detect a newly unlocked level or garden, and let retry
			// restore curlevel.
			curlevelold = curlevel;
			nextlevelold = nextlevel;
			nextgardenold = nextgarden;
			
			// A level that is a multiple of LEVELSPERSTAGE unlocks garden curlevel /
			// LEVELSPERSTAGE instead of advancing. nextgarden only ever grows.
			if (curlevel % LEVELSPERSTAGE == 0)			//created a branch in the map -> this was the last level on one stage
			{
				nextgarden = Mathf.Max(nextgarden, curlevel / LEVELSPERSTAGE);
			}
			else
			{
				// Otherwise curlevel advances, capped at NUMLEVELS, and nextlevel only ever grows.
				curlevel++;
				if (curlevel > NUMLEVELS) curlevel = NUMLEVELS;
				nextlevel = Mathf.Max(nextlevel, curlevel);
			}
			
			//added savegame when you advance; anticipating accidental application termination
			SaveGame();
			
			// When skipping, the phase 12 wait is bypassed.
			if (pulcskipping)
			{
				phase+=2;
			}
			else
			{
				phase++;
			}
		}
		//skip-able
		else if (phase == 12)
		{
			PULCInput();
			if (pulcskipping)
			{
				phase++;
			}
		}
		else if (phase == 13)
		{
			// Phase 14 then polls Ads_ProceedWithGame until it allows play to continue.
			Ads_ShowInterstitial(ChartboostSDK.CBLocation.LevelComplete);
			phase++;
		}
		else if (phase == 14)
		{
			if (Ads_ProceedWithGame())
			{
				phase++;
			}
		}
		else if (phase == 15)
		{
			// Nothing happens until PULCInput has set one of pulcclose, pulcretry or pulcnext.
			bool exittoworldmap = false;
			
			if (pulcclose)
			{
				sfx.Play((int)SFX.SFX_CLOSEPOPUP, false, sfxvol);
				
				continuetonextlevel = false;
				exittoworldmap = true;
			}
			else if (pulcretry)
			{
				sfx.Play((int)SFX.SFX_CLOSEPOPUP, false, sfxvol);

				SaveGame();
				
				FreePopUpLevelComplete();
				FreeCurrentLevel();
				
				curlevel = curlevelold;	//make sure that if you've unlocked a new level, we're replaying the last one
				
				PlayCurrentLevel();
			}
			else if (pulcnext)
			{
				sfx.Play((int)SFX.SFX_CLOSEPOPUP, false, sfxvol);

				continuetonextlevel = true;
				exittoworldmap = true;
			}
			
			// Close and Next both free the popup and the level and build the map, differing only
			// in continuetonextlevel.
			if (exittoworldmap)
			{
				amb.Stop(curamb);
				curamb = -1;
				
				FreePopUpLevelComplete();
				FreeCurrentLevel();
				
				InitMap();
				
				//new level?
				if (nextlevel > nextlevelold)
				{
					MapMoveAvatarSrc = dspMapLevels[nextlevelold].transform.localPosition + MAPAVATAROFFSET;
					MapMoveAvatarDest = dspMapLevels[nextlevel].transform.localPosition + MAPAVATAROFFSET;
					MapMoveAvatarToLevel = true;
					dspMapPointer.SetPosVec(MapMoveAvatarSrc - MAPAVATAROFFSET);
					dspMapAvatar.SetPosVec(MapMoveAvatarSrc);

					dspMapLevels[nextlevel].SetSprite("MapBadgeOff");
					nMapLevels[nextlevel].Disable();
					AdjustMapPosToLevel(nextlevel);
					
					phase = 30;
				}
				//new garden?
				else if (nextgarden > nextgardenold)
				{
					// For a newly unlocked garden, the avatar starts at the current nextlevel
					// marker and targets the garden badge.
					MapMoveAvatarSrc = dspMapLevels[nextlevel].transform.localPosition + MAPAVATAROFFSET;
					MapMoveAvatarDest = dspMapGardens[nextgarden].transform.localPosition + MAPAVATAROFFSET;
					MapMoveAvatarToLevel = false;
					dspMapPointer.SetPosVec(MapMoveAvatarSrc - MAPAVATAROFFSET);
					dspMapAvatar.SetPosVec(MapMoveAvatarSrc);
					
					dspMapGardens[nextgarden].SetSprite("MapBadgeGardenOff");
					AdjustMapPosToLevel(nextlevel);
					
					phase = 30;
				}
			}
		}
	}
	
	/// <summary>
	/// Pages through the how-to-play popup and, on close, restores the state stored in htpnextgs,
	/// htpnextss and htpnextphase.
	/// </summary>
	void FrameMove_Playing_HTP()
	{
		//main phase
		if (phase == 0)
		{
			//PICK ACTION
			if (lmbpressed)
			{
				//CLOSE
				if (MPointerInSprite(dspPopUpBtnClose))
				{
					sfx.Play((int)SFX.SFX_CLOSEPOPUP, false, sfxvol);
					
					PopUpSlideOut();
					phase++;
				}
				//PREV
				else if (htpcurpage > 0 && MPointerInSprite(dspHTPArrowLeft))
				{
					// Page changes free the current page before building the next. The bounds
					// checks keep htpcurpage within 0 to NUMHTPPAGES - 1.
					FreeHTPPage();
					htpcurpage--;
					InitHTPPage();
				}
				//NEXT PAGE
				else if (htpcurpage < NUMHTPPAGES - 1 && MPointerInSprite(dspHTPArrowRight))
				{
					FreeHTPPage();
					htpcurpage++;
					InitHTPPage();
				}
			}
		}
		//exit
		else if (phase == 1)
		{
			if (!dspPopUpBG.m_Moving)
			{
				FreeHTPPage();
				FreePopUpHTP();
				
				gs = htpnextgs;
				ss = htpnextss;
				phase = htpnextphase;
			}
		}
	}
}
