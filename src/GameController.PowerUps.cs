/*
 * Runs the per-frame handlers for several playing substates of the game controller. Each handler
 * is a step machine keyed on the shared `phase` field, and it moves on by changing `phase`, `ss`
 * or `gs`. The handlers cover goal flowers vanishing into their collection indicators, what
 * follows a move, the no-more-moves popup with retry or map exit, the pre-level popup, and the
 * whole power-up flow from picking a target to carrying out the effect. The power-up effects pass
 * through a shared cleanup step (phase 500), which restores the interface and then jumps to
 * `nextphase`.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ChartboostSDK;

public partial class GameController : MonoBehaviour
{
	/// <summary>
	/// Phase 0 waits for the scaling of the first kill-list sprite to finish, then shows or pulses
	/// the collected indicator for each removed goal resource. Phase 1 waits until every indicator
	/// animation has stopped before dropping those resources from the goal data.
	/// </summary>
	void FrameMove_Playing_ReqFlowersDisappearing()
	{
		if (phase == 0)
		{
			// Only entry 0 is checked, so `killlistint` must hold at least one key that is present
			// in `dspReqRes` when this runs.
			if (!dspReqRes[killlistint[0]].m_Scaling)
			{
				foreach (int un in killlistint)
				{
					int set = FlowerSet(un);
					if (set == FLOWERSET_REGULAR)
					{
						// A negative index means no box holds this flower yet, so the first slot
						// whose `flowerbox` value is negative is claimed. If every slot is taken,
						// the loop ends and no box is shown.
						int fbi = FlowerBoxInd(un);
						if (fbi < 0)
						{
							for (int i = 0; i < REGULARFLOWERS; i++)
							{
								if (flowerbox[i] < 0)
								{
									flowerbox[i] = un;
									dspFlowerBox[i].Enable();
									// The box starts at zero scale and grows through
									// `SCALESHOWLIST`. This sets `m_Scaling`, which phase 1 polls.
									dspFlowerBox[i].SetScale(Vector3.zero);
									dspFlowerSticker[i].Enable();
									dspFlowerSticker[i].SetSprite("FlowerSticker" + un);
									dspFlowerBox[i].ScaleListSet(SCALESHOWLIST);
									dspFlowerBox[i].ScaleListExecute(ENUM.SAEB.SAEB_STOP);
									break;
								}
							}
						}
						else
						{
							// If the flower already has a box, that box only pulses once through a
							// ping-pong scale.
							dspFlowerBox[fbi].Scale(SCALEONE, SCALESHOWHIDESCALE, SCALESHOWHIDESHORTDUR, ENUM.SAEB.SAEB_PINGPONG1);
						}
					}
					else if (set == FLOWERSET_WATER)
					{
						// The flag picks between the first grow-in animation and a single pulse.
						// The rock and spade branches below follow the same pattern with their own
						// flags.
						if (!wateringcancollected)
						{
							dspWateringCanCollected.Enable();
							dspWateringCanCollected.SetScale(Vector3.zero);
							dspWateringCanCollected.ScaleListSet(SCALESHOWLIST);
							dspWateringCanCollected.ScaleListExecute(ENUM.SAEB.SAEB_STOP);
						}
						else
						{
							dspWateringCanCollected.Scale(SCALEONE, SCALESHOWHIDESCALE, SCALESHOWHIDESHORTDUR, ENUM.SAEB.SAEB_PINGPONG1);
						}
					}
					else if (set == FLOWERSET_ROCK)
					{
						if (!rockscollected)
						{
							dspRocksCollected.Enable();
							dspRocksCollected.SetScale(Vector3.zero);
							dspRocksCollected.ScaleListSet(SCALESHOWLIST);
							dspRocksCollected.ScaleListExecute(ENUM.SAEB.SAEB_STOP);
						}
						else
						{
							dspRocksCollected.Scale(SCALEONE, SCALESHOWHIDESCALE, SCALESHOWHIDESHORTDUR, ENUM.SAEB.SAEB_PINGPONG1);
						}
					}
					else if (set == FLOWERSET_SPADE)
					{
						if (!spadecollected)
						{
							dspSpadeCollected.Enable();
							dspSpadeCollected.SetScale(Vector3.zero);
							dspSpadeCollected.ScaleListSet(SCALESHOWLIST);
							dspSpadeCollected.ScaleListExecute(ENUM.SAEB.SAEB_STOP);
						}
						else
						{
							dspSpadeCollected.Scale(SCALEONE, SCALESHOWHIDESCALE, SCALESHOWHIDESHORTDUR, ENUM.SAEB.SAEB_PINGPONG1);
						}
					}
				}

				phase++;
			}
		}
		else if (phase == 1)
		{
			// Any of the box or indicator animations may have been started in phase 0, so all of
			// them must be idle before the goal entries are removed.
			bool ready = true;
			for (int i = 0; i < REGULARFLOWERS; i++)
			{
				if (dspFlowerBox[i].m_Scaling)
				{
					ready = false;
					break;
				}
			}
			if (dspWateringCanCollected.m_Scaling || dspRocksCollected.m_Scaling || dspSpadeCollected.m_Scaling)
			{
				ready = false;
			}
			if (ready)
			{
				foreach (int un in killlistint)
				{
					// The entry is removed from both goal dictionaries, and its sprite is
					// destroyed before its key is dropped from `dspReqRes`. This order matters
					// because the sprite is looked up by that key.
					GoalRequiredResources.Remove(un);
					nReqRes.Remove(un);
					SM.DestroySprite(dspReqRes[un]);
					dspReqRes.Remove(un);
				}
				// The list is cleared so that the next call does not process these keys again.
				killlistint.Clear();

				ss = SS.SS_PLAYING_CHECKFORCOMPLETION;
				phase = 0;
			}
		}
	}

	void FrameMove_Playing_MoveDone()
	{
		if (phase == 0)
		{
			// Only an exact zero fails the level; any other value returns to normal play.
			if (MovesLeft == 0)
			{
				ss = SS.SS_PLAYING_LEVELFAILED;
				phase = 0;
			}
			else
			{
				ss = SS.SS_PLAYING_NORMAL;
				phase = 0;
			}
		}
	}

	void FrameMove_Playing_LevelFailed()
	{
		if (phase == 0)
		{
			// A failed level moves straight on to the no-more-moves popup on the next frame.
			ss = SS.SS_PLAYING_NOMOREMOVES;
			phase = 0;
		}
	}

	void FrameMove_Playing_NoMoreMoves()
	{
		if (phase == 0)
		{
			// Phase 0 fades the music and builds the popup. After a 0.2-second delay, phase 1
			// slides it in, and phase 2 waits for a click.
			amb.FadeOut(curamb, MUSFADEDUR, false);
			InitPopUpNoMoreMoves();
			gptimer = 0.2f;
			phase++;
		}
		else if (phase == 1)
		{
			gptimer -= dt;
			if (gptimer <= 0)
			{
				PopUpSlideIn(false);
				phase++;
			}
		}
		else if (phase == 2)
		{
			if (lmbpressed)
			{
				if (MPointerInSprite(dspPopUpBtnClose))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					// Closing skips the interstitial ad, but phase 5 still waits for
					// `Ads_ProceedWithGame` on every frame before it leaves for the map.
					phase = 5;//back to the map
				}
				else if (MPointerInGameButton(dgbPopUpBtnRetry))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					//go to game again
					Ads_ShowInterstitial(CBLocation.GameOver);
					phase++;
				}
			}
		}
		else if (phase == 3)
		{
			if (Ads_ProceedWithGame())
			{
				PopUpSlideOut();
				phase++;
			}
		}
		else if (phase == 4)
		{
			if (!dspPopUpBG.m_Moving)
			{
				FreePopUpNoMoreMoves();

				// The current state (`SS_PLAYING_NOMOREMOVES`, phase 0) is saved as the return
				// target. If the player closes the pre-level popup, its phase 3 restores this
				// state, and this handler's phase 0 rebuilds the no-more-moves popup.
				prelevelnextgs = gs;
				prelevelnextss = ss;
				prelevelnextphase = 0;

				gs = GS.GS_PLAYING;
				ss = SS.SS_PLAYING_PRELEVELPOPUP;
				phase = 0;
			}
		}
		else if (phase == 5 && Ads_ProceedWithGame())//back to map
		{
			FreePopUpNoMoreMoves();
			FreeCurrentLevel();
			InitMap();
			amb.Stop(curamb);
			curamb = -1;
		}
	}

	void FrameMove_Playing_PowerUp()
	{
		if (phase == 0)
		{
			// Phase 0 hides the hand and settings controls, temporarily disables the icons of the
			// other power-ups, and moves the active power-up's background to a fixed spot.
			dspInGameSettings.Disable();
			dspInterfaceDownHand.Disable();
			dspHand.Disable();
			dspHandPlus.Disable();
			for (int i = 0; i < NUMPOWERUPS; i++)
			{
				if(i != activepowerup)
				{
					alInterface.TempDisable(dspInterfaceDownPowerUpBG[i]);
					alInterface.TempDisable(dspInterfaceDownPowerUp[i]);
					alInterface.TempDisable(dspInterfaceDownPowerUpLock[i]);
				}
				else
				{
					dspInterfaceDownPowerUpBG[i].SetPosVec(new Vector3(384, -48f) * HILOMULT);
				}
			}

			List<PosValue> populatedfields = new List<PosValue>();

			for (int i = 0; i < BOARDHF; i++)
			{
				for (int j = 0; j < BOARDWF; j++)
				{
					if (FieldExists(i, j))
					{
						// The value is the Manhattan distance from the board centre, using integer
						// halves. For example, if BOARDHF and BOARDWF were 9, both halves would be
						// 4, and field (2,5) would score |4-2|+|4-5| = 3.
						populatedfields.Add(new PosValue(i, j, Mathf.Abs(BOARDHF / 2 - i) + Mathf.Abs(BOARDWF / 2 - j)));
					}
				}
			}

			populatedfields.Sort(CmpPosValueByValA);

			if(activepowerup == (int)ENUM.POWERUP.PUP_FLYSWATTER)
			{
				// The default target is the most central bug, or the spider's field when there is
				// no bug.
				scPowerUpTarget = scSpider;
				foreach (var elem in populatedfields)
				{
					if (BoardFields[elem.i, elem.j].Bug > 0)
					{
						scPowerUpTarget = new sCoord(elem.i, elem.j);
						break;
					}
				}
			}
			else
			{
				// This reads entry 0, so at least one field must exist on the board.
				scPowerUpTarget = new sCoord(populatedfields[0].i, populatedfields[0].j);
			}

			if (activepowerup == (int)ENUM.POWERUP.PUP_SHEARS)
			{
				// Shears get nine field markers and every other power-up gets one. The pointer is
				// always parented to marker 0.
				for (int i = 0; i < 9; i++)
				{
					dspPowerUpFieldMarker[i] = SM.CreateSpriteFromAtlas("PowerUpFieldMarker", alPopUp, AnchorBoard.transform);
				}
			}
			else
			{
				dspPowerUpFieldMarker[0] = SM.CreateSpriteFromAtlas("PowerUpFieldMarker", alPopUp, AnchorBoard.transform);
			}
			dspPowerUpPointer = SM.CreateSpriteFromAtlas("PowerUpPointer", alPopUp, dspPowerUpFieldMarker[0].transform);
			SetPowerUpPointer();

			dgbInterfaceDownPowerUpBtnDoIt.Enable();
			dgbInterfaceDownPowerUpBtnDont.Enable();

			// The description frame is built only when it is null, but phase 500 destroys it, so
			// each new power-up session builds it again. The title and text depend on
			// `activepowerup`, so they are always rebuilt.
			if (dspPowerUpDescBG == null)
			{
				dspPowerUpDescBG = SM.CreateSpriteFromAtlas("PopUpSmallFrame", alPopUp, dspInterfaceDownPowerUpBG[activepowerup].transform);
				dspPowerUpDescBG.SetPosVec(new Vector3(0, -80) * HILOMULT);
				dspPowerUpDescBG.Disable();
			}
			if (dspPowerUpDescTitle != null)
			{
				SM.DestroySprite(dspPowerUpDescTitle);
				dspPowerUpDescTitle = null;
			}
			Vector3 descpos1 = new Vector3(0, 52) * HILOMULT;
			Vector3 descpos2 = new Vector3(0, -17) * HILOMULT;
			// The unitool description uses its own vertical offsets for the title and the text.
			if (activepowerup == (int)ENUM.POWERUP.PUP_UNITOOL)
			{
				descpos1 = new Vector3(0, 60) * HILOMULT;
				descpos2 = new Vector3(0, -21) * HILOMULT;
			}
			dspPowerUpDescTitle = SM.CreateSpriteFromAtlas("PowerUpTitle" + activepowerup, alPopUp, dspPowerUpDescBG.transform);
			dspPowerUpDescTitle.SetMasterScale(SCALEONE * 1.33f);
			dspPowerUpDescTitle.SetPosVec(descpos1);
			dspPowerUpDescTitle.Disable();
			if (dtxPowerUpDescText != null)
			{
				dtxPowerUpDescText.Destroy();
				dtxPowerUpDescText = null;
			}
			dtxPowerUpDescText = CreateText(POWERUPDESC[activepowerup], GameFont2, 1, 1f, alPopUp, dspPowerUpDescBG.transform, descpos2, 1);
			dtxPowerUpDescText.Disable();
			// Each call pushes its sprite to the back. Sending the text first and the frame last
			// leaves the frame behind the title, and the title behind the text.
			alInterface.SendToBack(dtxPowerUpDescText.Sprite);
			alInterface.SendToBack(dspPowerUpDescTitle);
			alInterface.SendToBack(dspPowerUpDescBG);

			phase++;
		}
		else if (phase == 1)
		{
			// In phase 1 a tap can confirm, cancel, toggle the description, or pick a target
			// field.
			UpdateMsOvFld();
			if (lmbpressed)
			{
				if (MPointerInGameButton(dgbInterfaceDownPowerUpBtnDoIt))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					//hide everything
					SM.DestroySprite(dspPowerUpPointer);
					dspPowerUpPointer = null;
					for (int i = 0; i < 9; i++)
					{
						if (dspPowerUpFieldMarker[i] != null)
						{
							SM.DestroySprite(dspPowerUpFieldMarker[i]);
							dspPowerUpFieldMarker[i] = null;
						}
					}
					// Each power-up has its own block of ten phases. For example, `activepowerup`
					// 3 jumps to 130, the basket branch, and `activepowerup` 0 jumps to 100, the
					// bomb.
					phase = 100 + activepowerup * 10;
				}
				else if(MPointerInGameButton(dgbInterfaceDownPowerUpBtnDont))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					// Cancelling goes to 1000, then through the cleanup in 500 to 1001, which
					// returns to normal play.
					phase = 1000;
				}
				else if(MPointerInSprite(dspInterfaceDownPowerUp[activepowerup]))
				{
					// Tapping the active icon toggles the description panel. The panel slides 215
					// units up or down over 0.2 seconds and disables itself once it has slid out.
					if (powerupdescon)
					{
						dspPowerUpDescBG.MoveListSet(CreateSlideOutListV(dspPowerUpDescBG.transform.localPosition, dspPowerUpDescBG.transform.localPosition - new Vector3(0, 215) * HILOMULT, 0.2f));
						dspPowerUpDescBG.MoveListExecute(ENUM.SAEB.SAEB_DISABLE);
						powerupdescon = false;
					}
					else
					{
						alInterface.SetPriority(9);
						dspPowerUpDescBG.Enable();
						dspPowerUpDescTitle.Enable();
						dtxPowerUpDescText.Enable();
						dspPowerUpDescBG.MoveListSet(CreateEaseInListV(dspPowerUpDescBG.transform.localPosition, dspPowerUpDescBG.transform.localPosition + new Vector3(0, 215) * HILOMULT, 0.2f));
						dspPowerUpDescBG.MoveListExecute(ENUM.SAEB.SAEB_STOP);
						powerupdescon = true;
					}
				}
				else if(msovfldi >= 0 && FieldExists(msovfldi, msovfldj))
				{
					if (activepowerup == (int)ENUM.POWERUP.PUP_UNITOOL)
					{
						// The unitool cannot target a field holding flower 7. Phase 100 turns
						// flower 6 into flower 7 instead of destroying it.
						if (BoardFields[msovfldi, msovfldj].Flower == 7)
						{
							return;
						}
					}
					else if (activepowerup == (int)ENUM.POWERUP.PUP_SHEARS)
					{
						// Tapping the field that is already the shears target flips the cut
						// between horizontal and vertical.
						if (msovfldi == scPowerUpTarget.i && msovfldj == scPowerUpTarget.j)
						{
							shearshorizontal = !shearshorizontal;
						}
					}
					else if (activepowerup == (int)ENUM.POWERUP.PUP_COLORCOLLECT)
					{
						// The basket takes only flowers from set 0 or set 1.
						if (FlowerSet(BoardFields[msovfldi, msovfldj].Flower) != FLOWERSET_REGULAR && FlowerSet(BoardFields[msovfldi, msovfldj].Flower) != FLOWERSET_WATER)
						{
							return;
						}
					}
					else if (activepowerup == (int)ENUM.POWERUP.PUP_FLYSWATTER && BoardFields[msovfldi, msovfldj].Bug == 0)
					{
						// For the flyswatter, a field with no bug can still be chosen if the
						// spider is on it.
						if (scSpider.i != msovfldi || scSpider.j != msovfldj)
						{
							return;
						}
					}

					scPowerUpTarget.i = msovfldi;
					scPowerUpTarget.j = msovfldj;
					SetPowerUpPointer();

					// Phase 2 then follows the drag for as long as the button stays down.
					phase++;
				}
			}
		}
		else if (phase == 2)
		{
			// When the button is released, control goes back to phase 1 to wait for the next tap.
			if (!lmbisdown)
			{
				phase--;
				return;
			}
			UpdateMsOvFld();
			// The drag applies the same target filters as a tap, but it never flips the shears
			// orientation.
			if(msovfldi >= 0 && FieldExists(msovfldi, msovfldj))
			{
				if (activepowerup == (int)ENUM.POWERUP.PUP_UNITOOL)
				{
					// The bomb cannot be dragged onto flower 7 either.
					if (BoardFields[msovfldi, msovfldj].Flower == 7)
					{
						return;
					}
				}
				else if (activepowerup == (int)ENUM.POWERUP.PUP_COLORCOLLECT)
				{
					if (FlowerSet(BoardFields[msovfldi, msovfldj].Flower) != FLOWERSET_REGULAR && FlowerSet(BoardFields[msovfldi, msovfldj].Flower) != FLOWERSET_WATER)
					{
						return;
					}
				}
				else if (activepowerup == (int)ENUM.POWERUP.PUP_FLYSWATTER && BoardFields[msovfldi, msovfldj].Bug == 0)
				{
					if (scSpider.i != msovfldi || scSpider.j != msovfldj)
					{
						return;
					}
				}

				sCoord oldpowerup = scPowerUpTarget;
				scPowerUpTarget.i = msovfldi;
				scPowerUpTarget.j = msovfldj;
				//set the pointer
				if (scPowerUpTarget.i != oldpowerup.i || scPowerUpTarget.j != oldpowerup.j)
				{
					SetPowerUpPointer();
				}				
			}
		}
		else if(phase == 100)//bomb
		{
			// The bomb turns flower 6 into flower 7 and plays a twinkle burst. Any other flower is
			// destroyed for `SPF_BASE` points.
			if (BoardFields[scPowerUpTarget.i, scPowerUpTarget.j].Flower == 6)
			{
				BoardFields[scPowerUpTarget.i, scPowerUpTarget.j].Flower = 7;
				dspFlowers[scPowerUpTarget.i, scPowerUpTarget.j].SetSprite("Flower07");

				ParticleSystem part = InstantiateBlastRadial(matParticles_Twinkle, dspFlowers[scPowerUpTarget.i, scPowerUpTarget.j].transform.position, true);
				part.startSize = 50 * HILOMULT;
				part.startSpeed = 200 * HILOMULT;
			}
			else
			{
				DestroyFlower(scPowerUpTarget.i, scPowerUpTarget.j, SPF_BASE, true);
			}
			// All the effect branches set `nextphase` and then go through phase 500, so the
			// interface is restored before the effect carries on.
			nextphase = 101;
			phase = 500;
		}
		else if(phase == 101)
		{
			for(int i = 0; i < NUMPOWERUPS; i++)
			{
				if(dspInterfaceDownPowerUp[i].isEnabled())
				{
					// Every icon that is still enabled fades out over 0.5 seconds and disables
					// itself at the end.
					dspInterfaceDownPowerUp[i].Fade(1, 0, 0.5f, ENUM.SAEB.SAEB_DISABLE);
				}
			}
			gptimer = 0;
			// The board then goes to the matching state at its phase 2, with the timer reset to
			// zero.
			ss = SS.SS_PLAYING_MATCHING;
			phase = 2;
		}
		else if(phase == 110)//shears
		{
			nextphase = 111;
			phase = 500;
		}
		else if(phase == 111)
		{
			// The shears effect runs as a `SpecialShears` component on a new object under the
			// board anchor. It is placed in `SpecialsActive`, and the matching state is entered
			// straight away.
			GameObject spshears = new GameObject();
			spshears.name = string.Format("Special Shears at [{0},{1}]", scPowerUpTarget.i, scPowerUpTarget.j);
			spshears.transform.parent = AnchorBoard.transform;
			spshears.transform.localScale = SCALEONE;
			spshears.transform.localPosition = Vector3.zero;
			SpecialShears shr = spshears.AddComponent<SpecialShears>();
			if (shearshorizontal)
			{
				shr.Init(scPowerUpTarget.i, 0, 1);
			}
			else
			{
				shr.Init(8, scPowerUpTarget.j, 0);
			}
			SpecialsActive.Add(shr);
			for (int i = 0; i < NUMPOWERUPS; i++)
			{
				if (dspInterfaceDownPowerUp[i].isEnabled())
				{
					dspInterfaceDownPowerUp[i].Fade(1, 0, 0.5f, ENUM.SAEB.SAEB_DISABLE);
				}
			}
			gptimer = 0;
			ss = SS.SS_PLAYING_MATCHING;
			phase = 2;
		}
		else if(phase == 120)// + signs
		{
			// For every field whose flower is still a goal resource, a "+1" sprite is started at
			// the power-up icon and flies toward that flower at `1500 * HILOMULT` units per
			// second.
			Vector3 src = dspInterfaceDownPowerUp[activepowerup].transform.position;
			for (int i = 0; i < BOARDHF; i++)
			{
				for (int j = 0; j < BOARDWF; j++)
				{
					if (FieldExists(i, j) && BoardFields[i, j].Flower >= 0 && GoalRequiredResources.ContainsKey(BoardFields[i, j].Flower))
					{
						DKSprite newsp = SM.CreateSpriteFromAtlas("Digit_Plus_1", alInterface);// + 1
						Vector3 dst = dspFlowers[i, j].transform.position;
						Vector3 dir = (dst - src).normalized * (1500f * HILOMULT);
						newsp.transform.position = src;

						flyingpluses.Add(new FlyingPlusOne(i, j, src, dst, dir, newsp));
					}
				}
			}
			phase++;
		}
		else if(phase == 121)
		{
			bool ready = true;
			for (int i = 0; i < flyingpluses.Count; i++)
			{
				FlyingPlusOne fpo = flyingpluses[i];
				if (!fpo.done)
				{
					fpo.sprite.transform.position += fpo.velocity * dt;
					// A plus counts as arrived once its distance from the start reaches the full
					// path length. Its position is not snapped to the target.
					if ((fpo.sprite.transform.position - fpo.src).sqrMagnitude >= (fpo.dst - fpo.src).sqrMagnitude)
					{
						BoardPlusValues[fpo.i, fpo.j]++;
						// The per-field bonus is capped at 9, so a field already at 9 stays at 9
						// and keeps the "Digit_Plus_9" sprite.
						if (BoardPlusValues[fpo.i, fpo.j] > 9)
						{
							BoardPlusValues[fpo.i, fpo.j] = 9;
						}
						dspPluses[fpo.i, fpo.j].Enable();
						dspPluses[fpo.i, fpo.j].SetSprite("Digit_Plus_" + BoardPlusValues[fpo.i, fpo.j]);
						SM.DestroySprite(fpo.sprite);
						fpo.sprite = null;
						fpo.done = true;
						// The changed entry is written back into the list, so `done` is kept even
						// if `FlyingPlusOne` is a value type.
						flyingpluses[i] = fpo;
					}
					else
					{
						ready = false;
					}
				}
			}
			// `ready` stays true only when every plus has arrived. The list is then emptied for
			// the next use.
			if (ready)
			{
				flyingpluses.Clear();
				phase++;
			}
		}
		else if(phase == 122)
		{
			for (int i = 0; i < NUMPOWERUPS; i++)
			{
				if (dspInterfaceDownPowerUp[i].isEnabled())
				{
					dspInterfaceDownPowerUp[i].Fade(1, 0, 0.5f, ENUM.SAEB.SAEB_DISABLE);
				}
			}
			ss = SS.SS_PLAYING_NORMAL;
			phase = 1;
		}
		else if(phase == 130)//basket
		{
			// The basket collects every flower of the target's kind. For water, that is any flower
			// in the water set. For regular flowers, it is any flower with the same `FlowerColor`.
			dgbInterfaceDownPowerUpBtnDoIt.Disable();
			dgbInterfaceDownPowerUpBtnDont.Disable();
			dspPowerUpDescBG.Disable();
			dspPowerUpDescTitle.Disable();
			dtxPowerUpDescText.Disable();

			BasketFlowers.Clear();
			basketflowerset = FlowerSet(BoardFields[scPowerUpTarget.i, scPowerUpTarget.j].Flower);
			// When the set is water, the goal key becomes 6 instead of the target's own flower
			// value.
			basketflowercolor = basketflowerset == FLOWERSET_WATER ? 6 : BoardFields[scPowerUpTarget.i, scPowerUpTarget.j].Flower;
			Vector3 dstbasket = dspInterfaceDownPowerUp[activepowerup].transform.position;
			basketcountpluses = basketcount = 0;
			for (int i = 0; i < BOARDHF; i++)
			{
				for (int j = 0; j < BOARDWF; j++)
				{
					if (FieldExists(i, j))
					{
						if((basketflowerset == FLOWERSET_WATER && FlowerSet(BoardFields[i, j].Flower) == FLOWERSET_WATER) || (basketflowerset == FLOWERSET_REGULAR && FlowerColor(BoardFields[i, j].Flower) == basketflowercolor))
						{
							// Greenhouse fields are cleared but not flown, counted or scored.
							if (!BoardFields[i, j].Greenhouse)
							{
								Vector3 srcbasket = dspFlowers[i, j].transform.position;
								Vector3 p0 = dstbasket;
								// The curve tangents are built from the basket and flower
								// positions. `fractspeed` is `FIELDW * 3` divided by the tangent
								// length, so longer paths advance their fraction more slowly; for
								// example, a length of `3 * FIELDW` gives a speed of 1 per second.
								Vector3 t1base = p0 - new Vector3(srcbasket.x / 2, srcbasket.y);
								t1base.x *= 0.8f;
								Vector3 t0 = new Vector3(t1base.x, -t1base.y);
								float fractspeed = FIELDW * 3 / t1base.magnitude;
								DKSprite newspr = SM.CreateSpriteFromAtlas("Flower" + BoardFields[i, j].Flower.ToString("00"), alInterface);
								newspr.transform.position = srcbasket;

								BasketFlower bf = new BasketFlower(srcbasket, p0, t0, t1base, fractspeed, newspr);
								BasketFlowers[new sCoord(i, j)] = bf;

								basketcount++;
								basketcountpluses += BoardPlusValues[i, j];
							}
							// Water flowers are only blanked (set to -1 with the sprite disabled)
							// rather than passed to `DestroyFlower`, so they earn no points here.
							if (basketflowerset == FLOWERSET_WATER)
							{
								BoardFields[i, j].Flower = -1;
								dspFlowers[i, j].Disable();
							}
							else
							{
								DestroyFlower(i, j, 0, false);
							}
						}
					}
				}
			}
			phase++;
		}
		else if (phase == 131)//phase to fly out flowers
		{
			if(BasketFlowers.Count > 0)
			{
				Dictionary<sCoord, BasketFlower> newbaskets = new Dictionary<sCoord, BasketFlower>();
				foreach (var elem in BasketFlowers)
				{
					BasketFlower b = elem.Value;
					// After the first 15 percent of the path, each flower speeds up by 0.9 per
					// second, every second.
					if(b.fract > 0.15f)
					{
						b.fractspeed += 0.9f * dt;
					}					
					b.fract += b.fractspeed * dt;
					float t = b.fract;
					// These are the cubic Hermite basis functions. At t = 0 the position is `p0`,
					// at t = 1 it is `p1`, and at t = 0.5 the weights are 0.5, 0.5, 0.125 and
					// -0.125.
					float u = 2 * t * t * t - 3 * t * t + 1;
					float v = -2 * t * t * t + 3 * t * t;
					float w = t * t * t - 2 * t * t + t;
					float x = t * t * t - t * t;
					Vector3 pos = b.p0 * u + b.p1 * v + b.t0 * w + b.t1 * x;
					b.sprite.transform.position = pos;
					// Flowers that have passed the end are destroyed and left out of the new
					// dictionary. A fresh dictionary is built because the one being looped over
					// cannot be changed during the loop.
					if(b.fract > 1)
					{
						SM.DestroySprite(b.sprite);
					}
					else
					{
						newbaskets[elem.Key] = b;
					}
				}
				BasketFlowers = newbaskets;
			}
			else
			{
				basketflysrc = dspInterfaceDownPowerUp[activepowerup].transform.position;
				// The basket icon flies to the goal counter for its key. If that key is not a
				// goal, it flies to a point 50 units to the right of the score bar.
				if (GoalRequiredResources.ContainsKey(basketflowercolor))
				{
					basketflydst = dspReqRes[basketflowercolor].transform.position;
				}
				else
				{
					basketflydst = dspScoreBar.transform.position + new Vector3(50.0f, 0) * HILOMULT;
				}
				basketflydir = basketflydst - basketflysrc;
				basketflytotaltime = 1;
				basketflytime = 0;
				// The flight starts only after a `BTNJUMPPARTDUR` delay.
				gptimer = BTNJUMPPARTDUR;
				phase++;
			}
		}
		else if (phase == 132)//fly them in to the goal
		{
			gptimer -= dt;
			if(gptimer <= 0)
			{
				// The icon moves in a straight line and reaches the target after
				// `basketflytotaltime`, which is one second. Its local position is then reset to
				// zero.
				basketflytime += 1 * dt;
				dspInterfaceDownPowerUp[activepowerup].transform.position = basketflysrc  + basketflydir * basketflytime;
				if (basketflytime >= basketflytotaltime)
				{
					dspInterfaceDownPowerUp[activepowerup].SetPosVec(Vector3.zero);
					if (GoalRequiredResources.ContainsKey(basketflowercolor))
					{
						int oldvalue = nReqRes[basketflowercolor].Value;
						// Water lowers its goal by exactly one, however many flowers were taken.
						// Regular flowers lower it by the count plus the summed bonuses: for
						// example, 5 flowers with 3 bonus points against a goal of 6 give -2,
						// which is clamped to 0.
						if(basketflowerset == FLOWERSET_WATER)
						{
							GoalRequiredResources[basketflowercolor]--;
						}
						else
						{
							GoalRequiredResources[basketflowercolor] -= basketcount + basketcountpluses;
						}
						
						if (GoalRequiredResources[basketflowercolor] < 0)
						{
							GoalRequiredResources[basketflowercolor] = 0;
						}
						nReqRes[basketflowercolor].Value = GoalRequiredResources[basketflowercolor];
						// The sound plays only when this collection takes the goal from a nonzero
						// value to zero.
						if(nReqRes[basketflowercolor].Value == 0 && oldvalue != 0)
						{
							sfx.Play((int)ENUM.SFX.SFX_REQRESCOLLECTED, false, sfxvol);
						}
					}
					// Points are given only for flowers that flew, at `SPF_BASE` each. Bonus
					// values do not add to the score.
					AddScore(SPF_BASE * basketcount);
					nextphase = 133;
					phase = 500;
				}
			}
		}
		else if(phase == 133)
		{
			for (int i = 0; i < NUMPOWERUPS; i++)
			{
				if (dspInterfaceDownPowerUp[i].isEnabled())
				{
					dspInterfaceDownPowerUp[i].Fade(1, 0, 0.5f, ENUM.SAEB.SAEB_DISABLE);
				}
			}
			gptimer = 0;
			ss = SS.SS_PLAYING_MATCHING;
			phase = 2;
		}
		else if(phase == 140)
		{
			nextphase = 141;
			phase = 500;
		}
		else if(phase == 141)
		{
			for (int i = 0; i < NUMPOWERUPS; i++)
			{
				if (dspInterfaceDownPowerUp[i].isEnabled())
				{
					dspInterfaceDownPowerUp[i].Fade(1, 0, 0.5f, ENUM.SAEB.SAEB_DISABLE);
				}
			}
			// The flyswatter goes through cleanup first, then plays the splat sound and waits 0.4
			// seconds before it removes the target.
			sfx.Play((int)ENUM.SFX.SFX_BUGSPLAT, false, sfxvol);
			gptimer = 0.4f;
			phase++;
		}
		else if(phase == 142)
		{
			gptimer -= dt;
			if(gptimer <= 0)
			{
				// The spider is removed only when the target field has no bug and is the spider's
				// field. Otherwise the bug on the field is removed.
				if (BoardFields[scPowerUpTarget.i, scPowerUpTarget.j].Bug == 0 && scSpider.i == scPowerUpTarget.i && scSpider.j == scPowerUpTarget.j)
				{
					dspSpider.Disable();
					scSpider = new sCoord(-1, -1);
				}
				else
				{
					dspBugs[scPowerUpTarget.i, scPowerUpTarget.j].Disable();
					// A bug of type 4 carries a child sprite, which has to be destroyed
					// separately.
					if (BoardFields[scPowerUpTarget.i, scPowerUpTarget.j].Bug == 4)
					{
						SM.DestroySprite(dspBugs[scPowerUpTarget.i, scPowerUpTarget.j].transform.GetChild(0).gameObject.GetComponent<DKSprite>());
					}
					BoardFields[scPowerUpTarget.i, scPowerUpTarget.j].Bug = 0;
				}				
				dspBugSplat = SM.CreateSpriteFromAtlas("BugSplat", alBugs, dspFlowers[scPowerUpTarget.i, scPowerUpTarget.j].transform);
				// The splat sprite stays for 0.7 seconds, and then control goes to
				// `SS_PLAYING_WAITFORFLOWERSTOFLY`.
				gptimer = 0.7f;
				phase++;
			}
		}
		else if (phase == 143)
		{
			gptimer -= dt;
			if (gptimer <= 0)
			{
				SM.DestroySprite(dspBugSplat);
				dspBugSplat = null;
				ss = SS.SS_PLAYING_WAITFORFLOWERSTOFLY;
				phase = 0;
			}
		}
		else if(phase == 500)//before exiting special
		{
			// This is the shared exit for power-ups. It restores the hidden controls, and it shows
			// the hand-plus sprite only when `handplus` is positive.
			dspInGameSettings.Enable();
			dspInterfaceDownHand.Enable();
			dspHand.Enable();
			if (handplus > 0)
			{
				dspHandPlus.Enable();
			}
			alInterface.TempEnable();
			alInterface.SetPriority(alinterfacepriority);
			for (int i = 0; i < NUMPOWERUPS; i++)
			{
				if (i == activepowerup)
				{
					// The active background goes back to its own slot at x = 305 + i * 103; for
					// example, slot 2 returns to x = 511.
					dspInterfaceDownPowerUpBG[i].SetPosVec(new Vector3(305 + i * 103, -48f) * HILOMULT);
				}
			}
			SM.DestroySprite(dspPowerUpPointer);
			dspPowerUpPointer = null;
			for (int i = 0; i < 9; i++)
			{
				if (dspPowerUpFieldMarker[i] != null)
				{
					SM.DestroySprite(dspPowerUpFieldMarker[i]);
					dspPowerUpFieldMarker[i] = null;
				}
			}
			dgbInterfaceDownPowerUpBtnDoIt.Disable();
			dgbInterfaceDownPowerUpBtnDont.Disable();

			SM.DestroySprite(dspPowerUpDescBG);
			dspPowerUpDescBG = null;
			SM.DestroySprite(dspPowerUpDescTitle);
			dspPowerUpDescTitle = null;
			if (dtxPowerUpDescText != null)
			{
				dtxPowerUpDescText.Destroy();
				dtxPowerUpDescText = null;
			}
			// The description is marked off so that the next session starts with the panel hidden.
			powerupdescon = false;

			//and continue to go further
			phase = nextphase;
		}
		else if(phase == 1000)//close it
		{
			nextphase = 1001;
			phase = 500;
		}
		else if(phase == 1001)
		{
			ss = SS.SS_PLAYING_NORMAL;
			phase = 1;
		}
	}

	void FrameMove_Playing_PreLevelPopUp()
	{
		if (phase == 0)
		{
			// A locked game past the last free level leaves for the unlock screen instead of
			// showing the popup, and the map is freed first.
			if (!unlocked && curlevel > lastfreelevel)
			{
				FreeMap();
				nextgs = GS.GS_MAP;
				InitUnlockScreen();
				return;
			}
			InitPopUpPreLevel();
			PopUpSlideIn(true);
			phase++;
		}
		else if (phase == 1)
		{
			// The popup must finish sliding in before clicks are accepted in phase 2.
			if (!dspPopUpBG.m_Moving)
			{
				phase++;
			}
		}
		else if (phase == 2)
		{
			if (lmbpressed)
			{
				if (MPointerInSprite(dspPopUpBtnClose))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					PopUpSlideOut();
					phase++;
				}
				else if(MPointerInGameButton(dgbPopUpBtnPlay))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol);
					phase = 5;//to the game
				}
			}
		}
		else if (phase == 3)
		{
			if (!dspPopUpBG.m_Moving)
			{
				FreePopUpPreLevel();
				// After closing, control returns to whatever state was saved in the `prelevelnext`
				// fields by the caller that opened this popup.
				gs = prelevelnextgs;
				ss = prelevelnextss;
				phase = prelevelnextphase;
			}
		}
		else if (phase == 5)//to the game
		{
			// To start play, the popup, the map and the current level are all freed before the
			// level is set up again.
			FreePopUpPreLevel();
			FreeMap();
			FreeCurrentLevel();
			PlayCurrentLevel();
		}
	}
}
