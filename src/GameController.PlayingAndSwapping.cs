/*
 * Runs the per-frame state machines for normal play and for swapping the held flower with a board
 * flower, driven by the shared `phase` counter. FrameMove_Playing_Normal checks the hand and
 * available moves (phase 0), handles idle input, tutorials, hints and power-ups (1), shows the
 * level goals and fades the board in (10–19), animates a change of hand flower (20–22), and runs
 * the settings (30–39) and how-to-play (100–102) popups. Clicking a field listed in Moves switches
 * `ss` to SS_PLAYING_SWAPPING with phase 0. FrameMove_Playing_Swapping then slides the hand and a
 * temporary flower sprite past each other over SWAPDUR. It exchanges flower and plus values
 * between the hand and the field, uses up one move and hands off to SS_PLAYING_MATCHING. Every
 * change of `ss` here also resets `phase` to 0 so that the next state starts from its own setup
 * step.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameController : MonoBehaviour {
  private void FrameMove_Playing_Normal() {
    // CHECK HANDS
    if (phase == 0 ) {
      // The hand flower is saved before AdjustHand so that a change made by AdjustHand can be
      // detected. A false result from AdjustHand is treated as having no moves, and the level
      // fails.
      oldhandflower = handflower;
      if(AdjustHand()) {
        hinttimer = HINTDELAY;
        if (handflower != oldhandflower) {
          // The hand keeps showing the old flower so that the burst in phase 20 plays over it
          // before phase 21 switches to the new sprite.
          dspHand.SetSprite (
            string.Format ("Flower{0:d2}", oldhandflower));

          // A value of 7 is replaced by 6 before phase 20 uses oldhandflower to index
          // matParticles_Lattice.
          if (oldhandflower == 7) { 
            oldhandflower=6;
          }

          phase = 20;
        } else {
          phase ++;
        }
      }
      else {//no moves play(NO MOVES)=gameover
        Debug.Log("NO AVAILABLE MOVES!");
        ss = SS.SS_PLAYING_LEVELFAILED;
        phase = 0;
      }
    }

		else if (phase == 1 ) {//TUTORIAL CHECKING
			// The tutorial check runs once until htpchecked is cleared. Pages are tested in the
			// order 0, 3, 4, 5, 6, 7, 8, 9, and each test requires newhtp < 0, so the first unseen
			// page whose condition holds wins. For example, if page 0 has been seen and the level
			// requires resource 12, page 3 is chosen and the later pages are skipped in this pass.
			if (!htpchecked) {
				int newhtp = -1;

				if (!htpshown [0]) {
					newhtp = 0;
				}

				if (newhtp<0 && !htpshown [3]) {
					foreach (KeyValuePair<int, int> kv in Levels[curlevel].GoalRequireResource) {
						if (kv.Key == 8 || 
							kv.Key == 12) {
							newhtp = 3;
							break;
						}
					}
				}

				if (newhtp <0 && !htpshown[4]) {
					foreach(KeyValuePair<int,int> kv in Levels[curlevel].GoalRequireResource) {
						if (kv.Key == 6) {
							newhtp = 4;
							break;
						}
					}
				}

				if (newhtp<0 && !htpshown[5]) {
					if (Levels [curlevel].GoalClearJelly) {
						newhtp = 5;
					}
				}

				if (newhtp<0 && !htpshown[6]) {
					if (Levels [curlevel].GoalRemoveBugs) {
						newhtp = 6;
					}
				}

				if (newhtp<0 && !htpshown[7]) {
					for (int i=0;i<BOARDHF;i++) {
						for (int j=0;j<BOARDWF;j++) {
							if(!FieldExists(i,j))
							{
								continue;
							}

							if (BoardFields [i, j].Greenhouse) {
								newhtp = 7;
								// Setting i to BOARDHF together with break leaves both loops at
								// the first greenhouse found.
								i = BOARDHF;
								break;
							}
						}
					}
				}

				if (newhtp<0 && !htpshown[8]) {
					for (int i=0;i<BOARDHF;i++) {
						for (int j=0;j<BOARDWF;j++) {
							if(!FieldExists(i,j))
							{
								continue;
							}

							if (BoardFields [i, j].Cobweb) {
								newhtp = 8;
								i = BOARDHF;
								break;
							}
						}
					}
				}

				if (newhtp<0 && !htpshown[9]) {
					for (int i=0;i<NUMPOWERUPS;i++) {
						if (dspInterfaceDownPowerUp [i].isEnabled ()) {
							newhtp = 9;
							break;
						}
					}
				}

				// The page is marked shown and saved before it opens, so it does not come back.
				// Phase 101 waits for the popup to finish sliding in.
				if (newhtp >= 0) {
					htpshown [newhtp] = true;
					SaveGame();

					htpcurpage = newhtp;
					InitPopUpHTP ();
					PopUpSlideIn (false);
					phase = 101;
				} 

				htpchecked = true;
			}

			// While the hand sits at the small scale, it pops to 1.25 times the normal scale over
			// 0.2 s and then settles to normal over 0.12 s.
			if (dspHand.m_Scale.x == handsmallscale)
			{
				dspHand.ScaleListAdd(HANDNORMALSCALE*1.25f,0.2f);
				dspHand.ScaleListAdd(HANDNORMALSCALE,0.12f);
				dspHand.ScaleListExecute(ENUM.SAEB.SAEB_STOP);
			}

			// Every HINTDELAY seconds a random entry of Moves is shaken. Random.Range with ints
			// excludes the upper bound, so the index runs from 0 to Moves.Count - 1.
			hinttimer -= dt;
			if (hinttimer <= 0f) {
				hinttimer = HINTDELAY;

				scHint = Moves [Random.Range (0, Moves.Count)];
				Shake (dspFlowers [scHint.i, scHint.j]);
			}

			HandleFaces ();

			// Once MovesLeft drops to BLINKMOVESUNDER or below, the moves counter restarts its
			// grow-and-fade blink every BLINKMOVESEVERY seconds.
			if(MovesLeft<=BLINKMOVESUNDER){
				movesblinktimer -= dt;
				if (movesblinktimer <= 0f) {
					movesblinktimer = BLINKMOVESEVERY;

					dspMovesBlink.Enable();
					dspMovesBlink.Scale(SCALEONE*0f,SCALEONE*2f,0.5f, ENUM.SAEB.SAEB_STOP);
					dspMovesBlink.Fade(0.1f,0.9f,0.25f, ENUM.SAEB.SAEB_PINGPONG1);
				}
			}

			// Outside a swap, swappedcor holds (-1, -1). The field under the pointer is read below
			// through msovfldi/msovfldj, and a negative msovfldi means no field.
			swappedcor = new sCoord (-1, -1);
			UpdateMsOvFld ();

			if (lmbpressed)
			{
				// The settings button is tested first and returns at once, so a click on it never
				// reaches the power-ups or the board.
				if(MPointerInSprite(dspInGameSettings))
				{
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);
					dspInGameSettings.ScaleListSet(BTNJUMPLIST);
					dspInGameSettings.ScaleListExecute(ENUM.SAEB.SAEB_STOP);
					phase = 30;
					return;
				}

				else
				{
					for(int k=0;k<NUMPOWERUPS;k++) {
						if(MPointerInSprite(dspInterfaceDownPowerUp[k])) {
							sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);
              // The plus-one power-up activates only while some regular-set goal resource still
              // has a positive count. Otherwise the click plays the sound and is used up with no
              // effect. Plus-one enters the power-up state at phase 120, and any other power-up
              // enters at phase 0 with shearshorizontal set.
              if (k==(int)ENUM.POWERUP.PUP_PLUSONE) {
                bool somegoalleft=false;
                foreach(KeyValuePair<int,int> kv in GoalRequiredResources) {
                  if (FlowerSet(kv.Key)==FLOWERSET_REGULAR && kv.Value>0) {
                    somegoalleft=true;
                    break;
                  }
                }

                if (somegoalleft){
                  activepowerup = k;
                  ss = SS.SS_PLAYING_POWERUP;
                  phase = 120;
                }
              }
              else {
                shearshorizontal = true;
                activepowerup = k;
                ss = SS.SS_PLAYING_POWERUP;
                phase = 0;
              }
              return;
						}
					}
				}

				if(msovfldi>=0)
				{
					// Only fields listed in Moves start a swap; clicks on any other field are
					// ignored.
					for(int i=0;i<Moves.Count;i++) {
						if(msovfldi == Moves[i].i) {
							if(msovfldj == Moves[i].j) {
								ss = SS.SS_PLAYING_SWAPPING;
								phase = 0;
								
								break;
							}
						}
					}
				}
			}
		}

    else if(phase == 10) {
      // Up to three goal slots are filled in the fixed order jelly, collect, bugs, and g counts
      // them. For example, a level with jelly and bugs gives {GOAL_JELLY, GOAL_BUGS, -1} and g =
      // 2.
      for(int i=0;i<3;i++) { goals[i] = -1; }
      int g = 0;
      if (Levels[curlevel].GoalClearJelly) { goals[g] = GOAL_JELLY; g++; }
      if (GoalRequiredResources.Count>0) { goals[g] = GOAL_COLLECT; g++; }
      if (Levels[curlevel].GoalRemoveBugs) { goals[g] = GOAL_BUGS; g++; }
      // With no goals no board is built, so dspMsgGoals[0] stays as it was, and phase 12 skips
      // straight to phase 19 when it is null.
      if (g == 0) { // DO NOT SHOW IF THERE IS NO GOALS
      }
      else {
        // background board creation
        dspMsgBoard = SM.CreateSpriteFromAtlas("MessageBoard",alMsg,
          AnchorCenterScaled.transform,1);
        dspMsgBoard.SetPosVec(MSGPOSABOVE);

        Vector3 stind = Vector3.zero;
        Vector3 diff = Vector3.zero;

        // The goal lines are centred vertically. With one goal the offset is zero. With two, the
        // offsets are +24 and -24, and with three they are +42, 0 and -42, all times HILOMULT.
        if (g == 2) {
          stind = new Vector3(0f,24f)*HILOMULT;
          diff = new Vector3(0f,-48f)*HILOMULT;
        }
        else if (g == 3) {
          stind = new Vector3(0f,42f)*HILOMULT;
          diff = new Vector3(0f,-42f)*HILOMULT;
        }

        // feasible goals creation
        for(int k=0;k<3;k++) {
          if (goals[k] >= 0) {
            string nm=string.Empty;
            if (goals[k] == GOAL_JELLY) { 
              nm = "MessageTextFertilize"; }
            else if (goals[k] == GOAL_COLLECT) {
              nm = "MessageTextCollect"; }
            else if (goals[k] == GOAL_BUGS) {
              nm = "MessageTextGetRidOfBugs"; }

            dspMsgGoals[k] = SM.CreateSpriteFromAtlas(nm,alMsg,
              dspMsgBoard.transform,
              1);
            dspMsgGoals[k].SetPosVec(stind + k*diff);
          }
          else {
            // Goals are filled from slot 0 without gaps, so the first empty slot ends the loop.
            break;
          }
        }
      }

      // set fade out/timer for alphas for greenhouses and pluses + move gui
      gptimer = 0.5f;
      // Phase 11 waits the 0.5 s set just above before fading the board layers in.
      phase ++;
    }

    else if(phase == 11) {
      gptimer -= dt;
      // All five layers fade in over 0.3 s. Greenhouses stop at GREENHOUSEALPHA instead of full
      // opacity.
      if(gptimer<=0f) {
        //emerge board
        alBoard.TempEnable();
        alBoard.Fade(0.0f,1f,0.3f, ENUM.SAEB.SAEB_STOP);
        alFlowers.TempEnable();
        alFlowers.Fade(0.0f,1f,0.3f, ENUM.SAEB.SAEB_STOP);
        alGreenhouses.TempEnable();
        alGreenhouses.Fade(0.0f,GREENHOUSEALPHA,0.3f, ENUM.SAEB.SAEB_STOP);
        alPluses.TempEnable();
        alPluses.Fade(0.0f,1f,0.3f, ENUM.SAEB.SAEB_STOP);
        alBugs.TempEnable();
        alBugs.Fade(0.0f,1f,0.3f, ENUM.SAEB.SAEB_STOP);

        phase ++;
      }
    }

    else if(phase == 12) {
      // move up
      dspInterfaceUp.MoveListSet(CreateEaseInListV(
        dspInterfaceUp.transform.localPosition,
        Vector3.zero,
        0.5f));
      // The top bar eases to the origin and the bottom anchor eases to 95 units up, times
      // HILOMULT, each over 0.5 s. If no goal sprite was created, the message steps are skipped.
      dspInterfaceUp.MoveListExecute();

      // move down
      dspInterfaceDownAnchor.MoveListSet(CreateEaseInListV(
        dspInterfaceDownAnchor.transform.localPosition,
        new Vector3(0f,95f)*HILOMULT,
        0.5f));
      dspInterfaceDownAnchor.MoveListExecute();

      if(dspMsgGoals[0] != null) {
        phase ++;
      }
      else {
        phase = 19;
      }
    }

    else if(phase == 13) {
      if(!(dspInterfaceUp.m_Moving)){
				// When screenshotuptolevel is positive, the message board is never shown. The jump
				// goes to phase 16, which only waits for the board to stop moving before clearing
				// it.
				if(screenshotuptolevel>0)
				{
					phase+=3;
					return;
				}
				sfx.Play((int)ENUM.SFX.SFX_SWAPPING, false, sfxvol, true);
        dspMsgBoard.MoveListSet(CreateOscillateInListV(
          dspMsgBoard.transform.localPosition,
          Vector3.zero,
          0.3f));
        dspMsgBoard.MoveListExecute();

        phase ++;
      }
    }

    else if(phase == 14) {
      if(!(dspMsgBoard.m_Moving)) {
				gptimer = MSGDUR;
        phase ++;
      }
    }

    else if(phase == 15) {
      gptimer-=dt;
      // The message is dismissed after MSGDUR seconds or earlier by a click on the board. Either
      // way it slides back out to MSGPOSABOVE.
      if(gptimer<=0f || (lmbpressed && MPointerInSprite(dspMsgBoard))) {
        sfx.Play((int)ENUM.SFX.SFX_SWAPPING, false, sfxvol, true);
        dspMsgBoard.MoveListSet(CreateSlideOutListV(
          dspMsgBoard.transform.localPosition,
          MSGPOSABOVE,0.2f));
        dspMsgBoard.MoveListExecute();

        phase ++;
      }
    }

    else if(phase == 16) {
      if(!(dspMsgBoard.m_Moving)) {
        // Clearing alMsg and then nulling the references leaves dspMsgGoals[0] null for the next
        // check in phase 12.
        alMsg.Clear();
        dspMsgBoard = null;
        for(int i=0;i<3;i++) {dspMsgGoals[i] = null; }

        // Bugs fly in only on levels whose goal is to remove bugs. Otherwise play starts at once.
        if(Levels[curlevel].GoalRemoveBugs) {
          phase ++;
        }
        else {
          phase = 19;
        }
      }
    }

    else if(phase == 17) {
      sfx.Play((int)ENUM.SFX.SFX_BUGSFLY, false, sfxvol, true);
      for(int i=0;i<BOARDHF;i++) {
        for(int j=0;j<BOARDWF;j++) {
					if(!FieldExists(i,j))
					{
						continue;
					}

          // Each existing field with a positive Bug count gets a fly-in animation. Phase 18 waits
          // until no bug sprite is still moving.
          if(BoardFields[i,j].Bug>0) {
            BugFlyIn(i,j);
          }
        }
      }
      phase ++;
    }

    else if(phase == 18) {
      if(!alBugs.HasMovingSprites()) {
        phase = 19;
      }
    }

    else if(phase == 19) {
      ss = SS.SS_PLAYING_NORMAL;
      phase = 0;
    }

    else if (phase ==20)
    {//flower burst
      // The burst uses the lattice material of the previous hand flower and sits 99 units in front
      // of the hand on z. Its speed and size are scaled by HILOMULT, and it is destroyed after its
      // duration.
      ParticleSystem ps= (ParticleSystem) Instantiate(refParticles_BlastLattice);
      ps.renderer.sharedMaterial = matParticles_Lattice[oldhandflower];
      ps.renderer.sortingLayerID = 9;
      ps.transform.position = dspHand.transform.position + new Vector3(0f,0f,-99f);
      ps.startSpeed *= HILOMULT;
      ps.startSize *= HILOMULT;
      ps.Play();
      
      Destroy(ps.gameObject,ps.duration);	

      gptimer = BTNJUMPPARTDUR;
      phase ++;
    }

    else if (phase ==21)
    {
      gptimer-=dt;
      // After BTNJUMPPARTDUR the hand is hidden and switched to the new flower. Phase 22 shows it
      // again 0.4 s later, growing from zero to HANDSMALLSCALE, and then returns to phase 1.
      if (gptimer <= 0f)
      {
        gptimer =0.4f;

        dspHand.Disable();
        dspHand.SetSprite( string.Format("Flower{0:d2}",handflower) );
        phase ++;
      }
    }

    else if (phase ==22)
    {
      gptimer-=dt;
      if (gptimer <= 0f)
      {
        dspHand.Enable();
        dspHand.Scale(Vector3.zero,HANDSMALLSCALE,0.3f, ENUM.SAEB.SAEB_STOP);
        phase =1;
      }
    }

		//SETTINGS
    else if (phase == 30) {
      // After a 0.3 s wait, the settings button fades out while the popup slides in. Phase 32 then
      // waits for the background to stop before phase 33 accepts clicks.
      InitPopUpInGameSettings();
      gptimer = 0.3f;
      phase ++;
    }
    
    else if (phase == 31) {
      gptimer-=dt;
      if (gptimer <= 0f) {
        dspInGameSettings.Fade(1f,0f,0.3f, ENUM.SAEB.SAEB_STOP);
        PopUpSlideIn(false);
        phase ++;
      }
    }

    else if (phase == 32) {
      if (!dspPopUpBG.m_Moving) 
      {
        phase++;
      }
    }

    else if (phase == 33) {
      if (lmbpressed) {
        if (MPointerInSprite(dspPopUpBtnClose)) {
          sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);PopUpSlideOut();

          dspInGameSettings.Fade(0f,1f,0.3f, ENUM.SAEB.SAEB_STOP);phase = 39;
        }
        else if (MPointerInSprite(dspPopUpBtnMusic)) {
          sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);

          // The music toggle sets both music and ambience to musvol, either 0 or MUSICVOLUME, and
          // saves the choice.
          if(musicon){
            musicon= false;
            dspPopUpMusicOff.Enable();
            musvol = 0f;
            mus.Volume = musvol;
            mus.SetVolumeAll(musvol);
            amb.Volume = musvol;
            amb.SetVolumeAll(musvol);
          }
          else {
            musicon = true;
            dspPopUpMusicOff.Disable();
            musvol = MUSICVOLUME;
            mus.Volume = musvol;
            mus.SetVolumeAll(musvol);
            amb.Volume = musvol;
            amb.SetVolumeAll(musvol);
          }
          SaveGame();
        }
        else if (MPointerInSprite(dspPopUpBtnSound)) {
          // The click is played before muting and after unmuting, so it is heard in both
          // directions.
          if(sfxon){
            sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);

            sfxon = false;
            dspPopUpSoundOff.Enable();
            sfxvol = 0f;
            sfx.Volume = sfxvol;
            sfx.SetVolumeAll(sfxvol);
          }
          else {
            sfxon = true;
            dspPopUpSoundOff.Disable();
            sfxvol = 1f;
            sfx.Volume = sfxvol;
            sfx.SetVolumeAll(sfxvol);

            sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);
          }
          SaveGame();
        }
        else if(MPointerInGameButton(dgbPopUpBtnQuitLevel)){
          // Quitting saves, stops the current ambience, frees the popup and the level, and opens
          // the map. The phase is left unchanged here.
          sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);
          SaveGame();
          amb.Stop(curamb);
          curamb = -1;
          FreePopUpInGameSettings();
          FreeCurrentLevel();
          InitMap();
        }
        else if(MPointerInGameButton(dgbPopUpBtnHTP)) {
					sfx.Play((int)ENUM.SFX.SFX_CLICK, false, sfxvol, true);
          PopUpSlideOut();

          // The how-to-play path first waits in phase 100 for the settings popup to slide out,
          // frees it, and then opens page 0.
          phase = 100;
        }
      }
    }
      
    else if (phase == 39) {
      if (!dspPopUpBG.m_Moving) 
      {
        FreePopUpInGameSettings();
        phase = 1;
      }
    }

    else if(phase == 100) {
      if (!dspPopUpBG.m_Moving) 
      {
        FreePopUpInGameSettings();

        htpcurpage = 0;
        InitPopUpHTP ();
        PopUpSlideIn (false);
        phase ++;
      }
    }

    else if (phase == 101) {
      if (!dspPopUpBG.m_Moving) 
      {
				// The htpnext fields record this state, with phase 102, as the state to return to
				// once the how-to-play popup closes. Phase 102 fades the settings button back in
				// and resumes idle play.
				htpnextgs = gs;
				htpnextss = ss;
				htpnextphase = 102;

				gs = GS.GS_PLAYING;
				ss = SS.SS_HTPPOPUP;
				phase = 0;
      }
    }

		else if(phase == 102) {
			dspInGameSettings.Fade(0f,1f,0.3f, ENUM.SAEB.SAEB_STOP);
			phase = 1;
		}
  }
  
  
  /// <summary>
  /// Phase 0 prepares the swap animation. Phase 1 moves the sprites each frame and, after SWAPDUR
  /// seconds, commits the swap.
  /// </summary>
  private void FrameMove_Playing_Swapping() {
    if(phase == 0) {//SETUP SWAP
      swappedcor = new sCoord(msovfldi,msovfldj);

      //repos
      swaptime = 0f;
      swapflwpos = dspFlowers[msovfldi,msovfldj].transform.position;
      // swaphanddpos is a velocity: the hand-to-field offset divided by SWAPDUR. For example, a
      // field 200 units to the right with SWAPDUR 0.25 gives 800 units per second. The hand
      // reaches the field in SWAPDUR while the copy of the field flower moves the same distance
      // toward the hand.
      swaphanddpos = (swapflwpos - dspHand.transform.position)/SWAPDUR;

      // The temporary flower sprite is created once and reused on later swaps.
      if(dspSwappingFlower == null) {
        dspSwappingFlower = SM.CreateSpriteFromAtlas("Flower00",alInterface,
          AnchorBoard.transform,1); 
      }
      else {
        dspSwappingFlower.Enable();
      }

      dspSwappingFlower.SetSprite( string.Format("Flower{0:d2}",BoardFields[msovfldi,msovfldj].Flower) );
      dspSwappingFlower.SetScale(SCALEONE);
      dspSwappingFlower.SetPosVec(BoardCor2FlwPos(msovfldi,msovfldj));

      // The real board sprite is hidden, and the field's plus sprite is reparented onto the moving
      // copy so that it travels with it.
      dspFlowers[msovfldi,msovfldj].Disable();

			if(dspPluses[msovfldi,msovfldj]!=null) {
				dspPluses[msovfldi,msovfldj].transform.parent = dspSwappingFlower.transform;
				dspPluses[msovfldi,msovfldj].SetMasterScale(SCALEONE);
				dspPluses[msovfldi,msovfldj].SetPosVec(PLUSCOORDS);
			}

			alPluses.BringToFront(dspHandPlus);

      sfx.Play((int)ENUM.SFX.SFX_SWAPPING, false, sfxvol, true);

      phase ++;
    }

    else if(phase == 1) {//START SWAPPING
      swaptime += dt;
      // When time runs out, swaptime is clamped and the plus sprite goes back under the board
      // sprite.
      if (swaptime>=SWAPDUR) {
        dspSwappingFlower.Disable();

				if(dspPluses[msovfldi,msovfldj]!=null) {
					dspPluses[msovfldi,msovfldj].transform.parent = dspFlowers[msovfldi,msovfldj].transform;
					dspPluses[msovfldi,msovfldj].SetMasterScale(SCALEONE);
					dspPluses[msovfldi,msovfldj].SetPosVec(PLUSCOORDS);
				}

        swaptime = SWAPDUR;
        int t;

        // flower swapping + scale small 
        t = handflower;
        handflower = BoardFields[msovfldi,msovfldj].Flower;
        BoardFields[msovfldi,msovfldj].Flower = t;

        dspFlowers[msovfldi,msovfldj].Enable();
        dspFlowers[msovfldi,msovfldj].SetSprite( string.Format("Flower{0:d2}",t) );

        dspHand.SetSprite( string.Format("Flower{0:d2}",handflower) );
        dspHand.SetPosVec(handpos);
        dspHand.SetScale(HANDSMALLSCALE);

        // plus swapping + visible on/off
        t = handplus;
        handplus = BoardPlusValues[msovfldi,msovfldj];
        BoardPlusValues[msovfldi,msovfldj] = t;

        if(handplus>0) {
          dspHandPlus.Enable();
          dspHandPlus.SetSprite( string.Format("Digit_Plus_{0}",handplus) );
        }
        else {
          dspHandPlus.Disable();
        }

				if(BoardPlusValues[msovfldi,msovfldj]>0) {
					dspPluses[msovfldi,msovfldj].Enable();
					dspPluses[msovfldi,msovfldj].SetSprite( 
            string.Format("Digit_Plus_{0}",BoardPlusValues[msovfldi,msovfldj]) );
				}
        else {
          if (dspPluses[msovfldi,msovfldj]!=null) {
					  dspPluses[msovfldi,msovfldj].Disable();
          }
        }

        // One move is used up. Plus-affected flags are reset only on levels that require
        // resources.
        MovesLeft --;
        nMovesLeft.Value = MovesLeft;
        if(Levels[curlevel].GoalRequireResource.Count>0) {
          for(int i=0;i<BOARDHF;i++) {
            for(int j=0;j<BOARDWF;j++) {
              BoardPlusAffected[i,j] = false;
            }
          }
        }

        // These counters and flags are reset so that the matching state starts a fresh chain for
        // this move.
        matchround = 0;
        shouldweaveweb = true;
        somebugsremoved = false;

        ss = SS.SS_PLAYING_MATCHING;
        phase = 0;
      }
      
      else {
        // Until SWAPDUR is reached, the hand and the copy move in opposite directions by the same
        // step each frame.
        dspHand.transform.position += swaphanddpos*dt;
        dspSwappingFlower.transform.position -= swaphanddpos*dt;
      }
    }
  }
}
