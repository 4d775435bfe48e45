/*
 * Runs the garden minigame as a per-frame state machine for play, time-up and completion, plus
 * setup, teardown and grid helpers. Each FrameMove_Garden_ method steps through numbered phase
 * values, doing one-time work in phase 0 and often returning early so one step happens per call.
 * GardenInit builds the sprites and calls GardenReset to fill GardenFields and GardenFlowers. The
 * normal handler changes those arrays with the selected tool under the pointer, and
 * GardenCheckForCompletion compares them with Gardens[curgarden].ReqFld and ReqFlw. With
 * gardenedit set, the timer, ice and clouds are skipped and flowers are placed fully grown;
 * GardenFree releases everything before InitMap.
 */
using UnityEngine;

public partial class GameController : MonoBehaviour
{
/// <summary>
/// Phase 0 starts the timer and music unless editing, and phase 1 redraws the arrow sprites for the
/// current tool set. Phase 2 is the interactive loop; a finished arrow slide sends it back to phase
/// 1 so the arrows are redrawn for the new set.
/// </summary>
private void FrameMove_Garden_Normal()
    {
    if (phase==0)
        {
        if (!gardenedit)
            {
            // Each time phase 0 runs outside edit mode, the timer refills to gardentime and the
            // bar is redrawn to match.
            gardentimer=gardentime;
            GardenUpdateTimeBar();
            curmusic=(int)ENUM.MUS.MUS_GARDEN;
            mus.Play(curmusic,false,musvol,true);
            }
        // Both slide flags start cleared, so phase 2 takes input at once instead of continuing a
        // slide.
        gardenleftarrowacting=false;
        gardenrightarrowacting=false;
        phase++;
        }
    else if (phase==1)
        {
        // Both arrows are first set to their active sprites, then the one at the end of the range
        // is ghosted: the left arrow for set 0, the right for set 2. Set 1 shows both arrows
        // active.
        dspGardenArrowLeft.SetSprite("GardenArrowLeft");
        dspGardenArrowRight.SetSprite("GardenArrowRight");
        if (gardenactiveset==0)
            dspGardenArrowLeft.SetSprite("GardenArrowLeftGhost");
        else if (gardenactiveset==2)
            dspGardenArrowRight.SetSprite("GardenArrowRightGhost");
        phase++;
        }
    else if (phase==2)
        {
        // cloud_index stays -1 when no field is under the pointer; otherwise it takes
        // GardenCloudOverField's answer, and only values of 0 or more count as a cloud.
        int cloud_index=-1;
        if (!gardenedit)
            {
            // Completion is tested before the timer is reduced, so a garden finished on this frame
            // wins even if time would have run out.
            if (GardenCheckForCompletion())
                {
                ss=SS.SS_GARDEN_COMPLETED;
                phase=0;
                return;
                }
            else
                {
                // fsd and sd are the whole seconds before and after the decrement, and a countdown
                // digit is made only when that floor drops below 10. Example: 10.02 to 9.98 gives
                // fsd 10 and sd 9, so digit 10 (sd+1) appears; 9.50 to 9.48 stays at 9 and makes
                // nothing.
                int fsd=Mathf.FloorToInt(gardentimer);
                gardentimer-=dt;
                GardenUpdateTimeBar();
                if (gardentimer<=0.0f)
                    {
                    ss=SS.SS_GARDEN_TIMEUP;
                    phase=0;
                    return;
                    }
                else
                    {
                    int sd=Mathf.FloorToInt(gardentimer);
                    if (sd<fsd && sd<10)
                        {
                        // The digit shows sd+1, the second that just ended. It is parented to the
                        // upper interface at GARDENCOUNTDOWNPOS and starts at zero scale.
                        DKNumber countdown=CreateNumber(2,"Digit_Needed_",alGarden,GARDENCOUNTDOWNPOS,sd+1,dspGardenInterfaceUp.transform,-0.5f);
                        countdown.name="nCountDown";
                        countdown.SetScale(Vector3.zero);
                        countdown.gameObject.AddComponent<CountDownNumber>();
                        }
                    // Ice and clouds only advance while the timer runs. When GardenHandleClouds
                    // returns true, the frame ends before slides or input are handled.
                    GardenHandleIce();
                    if (GardenHandleClouds())
                        return;
                    }
                }
            }

        if (gardenleftarrowacting)
            {
            // The left slide moves the tools in the positive x direction, toward a destination
            // 3*GARDENTOOLSDIST.x further right, at the same speed as the right slide below.
            AnchorGardenTools.transform.localPosition+=GARDENTOOLSSPEED*dt;
            // An overshoot is clamped to gardentoolsdestx. The marker is then placed against the
            // new anchor position, and phase 1 redraws the arrows.
            if (AnchorGardenTools.transform.localPosition.x>=gardentoolsdestx)
                {
                AnchorGardenTools.transform.localPosition=new Vector3(gardentoolsdestx,AnchorGardenTools.transform.localPosition.y);
                GardenSetMarker();
                gardenleftarrowacting=false;
                phase=1;
                }
            // Alpha is refreshed on every slide frame so tools fade as they leave the three
            // visible slots. The return blocks tool and field input until the slide ends.
            GardenToolsSetAlpha();
            return;
            }
        else if (gardenrightarrowacting)
            {
            // This mirrors the left slide, moving toward a destination 3*GARDENTOOLSDIST.x further
            // left and clamping the same way.
            AnchorGardenTools.transform.localPosition-=GARDENTOOLSSPEED*dt;
            if (AnchorGardenTools.transform.localPosition.x<=gardentoolsdestx)
                {
                AnchorGardenTools.transform.localPosition=new Vector3(gardentoolsdestx,AnchorGardenTools.transform.localPosition.y);
                GardenSetMarker();
                gardenrightarrowacting=false;
                phase=1;
                }
            GardenToolsSetAlpha();
            return;
            }

        // This sets msovfldi and msovfldj, which are used below; a negative msovfldi skips all
        // field handling.
        GardenUpdateMsOvFld();
        // Picking tools happens only on lmbpressed. Field work goes on while lmbisdown holds,
        // applying the mode chosen by the press to each field the pointer passes over. Once the
        // button is up, gardenmode returns to none.
        if (lmbisdown)
            {
            if (lmbpressed)
                {
                // The exit button is not checked in edit mode. The arrow and tool checks that
                // follow run in both modes.
                if (gardenedit)
                    {
                    }
                else if (MPointerInSprite(dspGardenBtnExit))
                    {
                    // The garden music is closed and everything is freed before the map is built.
                    // The return keeps the rest of this frame from touching freed sprites.
                    mus.Close((int)ENUM.MUS.MUS_GARDEN);
                    curmusic=-1;
                    GardenFree();
                    InitMap();
                    return;
                    }
                if (MPointerInSprite(dspGardenArrowLeft))
                    {
                    // There are three tool sets (0 to 2) of three tools each. Moving left shifts
                    // the selected index by -3 so it keeps its slot in the new set; for example,
                    // tool 4 in set 1 becomes tool 1 in set 0. A negative index, the clear tool,
                    // is not shifted and keeps its marker. The marker for a strip tool is hidden
                    // until the slide ends.
                    if (gardenactiveset>0)
                        {
                        gardenactiveset--;
                        if (gardenactiveset==0)
                            dspGardenArrowLeft.SetSprite("GardenArrowLeftGhost");
                        // The destination is one set width, three tool spacings, right of the
                        // anchor's current position.
                        gardentoolsdestx=AnchorGardenTools.transform.localPosition.x+3.0f*GARDENTOOLSDIST.x;
                        if (gardenactivetool>=0)
                            {
                            gardenactivetool-=3;
                            dspGardenSelectMarker.Disable();
                            }
                        gardenleftarrowacting=true;
                        }
                    }
                else if (MPointerInSprite(dspGardenArrowRight))
                    {
                    if (gardenactiveset<2)
                        {
                        gardenactiveset++;
                        if (gardenactiveset==2)
                            dspGardenArrowRight.SetSprite("GardenArrowRightGhost");
                        // Moving right mirrors the left case: for example, tool 2 in set 0 becomes
                        // tool 5 in set 1, and the destination is three spacings further left.
                        gardentoolsdestx=AnchorGardenTools.transform.localPosition.x-3.0f*GARDENTOOLSDIST.x;
                        if (gardenactivetool>=0)
                            {
                            gardenactivetool+=3;
                            dspGardenSelectMarker.Disable();
                            }
                        gardenrightarrowacting=true;
                        }
                    }
                else if (MPointerInSprite(dspGardenToolClear))
                    {
                    // The clear button is outside the sliding strip, so it can be picked whatever
                    // set is showing.
                    gardenactivetool=GARDENTOOL_CLEAR;
                    GardenSetMarker();
                    }
                else
                    {
                    // Only the three tools of the visible set are hit-tested. i is a global tool
                    // index, so set 1 tests tools 3 to 5.
                    for (int i=gardenactiveset*3;i<gardenactiveset*3+3;i++)
                        {
                        if (MPointerInSprite(dspGardenTools[i]))
                            {
                            gardenactivetool=i;
                            GardenSetMarker();
                            }
                        }
                    }
                } // if lmbpressed

            if (msovfldi>=0)
                {
                cloud_index=GardenCloudOverField(msovfldi,msovfldj);
                if (lmbpressed)
                    {
                    // A press on a cloud starts a swipe by recording the cloud and mposw. The
                    // return keeps any tool from acting under the cloud.
                    if (cloud_index>=0)
                        {
                        swipingcloud=cloud_index;
                        cloudswipestartpos=mposw;
                        return;
                        }
                    // A press on ice removes one strength level. At 0 the ice sprite is destroyed;
                    // otherwise it switches to the matching Ice image, so strength 2 pressed once
                    // shows Ice1. The return stops the tool from acting on this press.
                    if (GardenIce[msovfldi,msovfldj]>0)
                        {
                        GardenIce[msovfldi,msovfldj]--;
                        sfx.Play((int)ENUM.SFX.SFX_ICECRACK,false,sfxvol,true);
                        if (GardenIce[msovfldi,msovfldj]==0)
                            SM.DestroySprite(dspGardenIce[msovfldi,msovfldj]);
                        else
                            dspGardenIce[msovfldi,msovfldj].SetSprite("Ice"+GardenIce[msovfldi,msovfldj]);
                        return;
                        }
                    }

                // Every tool branch acts only on fields without cloud or ice, and only while
                // gardenmode equals the mode set by the press that began the drag. A drag that
                // starts on ice or a cloud leaves gardenmode at none and changes nothing.
                if (gardenactivetool==GARDENTOOL_CLEAR)
                    {
                    if (cloud_index<0 && GardenIce[msovfldi,msovfldj]==0)
                        {
                        if (lmbpressed)
                            gardenmode=GARDENMODE_CLEAR;
                        if (gardenmode==GARDENMODE_CLEAR)
                            {
                            // The clear sound starts only when something is actually removed and
                            // the sound is not already playing, so dragging over empty fields
                            // stays silent.
                            if (!sfx.isPlaying((int)ENUM.SFX.SFX_GARDENCLEAR))
                                {
                                if (GardenFields[msovfldi,msovfldj]!=GARDENFIELD_CLEAR
                                    || GardenFlowers[msovfldi,msovfldj]>=0)
                                    sfx.Play((int)ENUM.SFX.SFX_GARDENCLEAR,false,sfxvol,true);
                                }
                            // The field and any flower are wiped. Path sprites are then recomputed
                            // because neighbours may have lost a connection, and in edit mode the
                            // plan cell is hidden as well.
                            GardenFields[msovfldi,msovfldj]=GARDENFIELD_CLEAR;
                            dspGardenFields[msovfldi,msovfldj].Disable();
                            GardenFlowers[msovfldi,msovfldj]=-1;
                            dspGardenFlowers[msovfldi,msovfldj].Disable();
                            GardenUpdatePath();
                            if (gardenedit)
                                dspGardenPlan[msovfldi,msovfldj].Disable();
                            }
                        }
                    } // Clear Tool
                else if (gardenactivetool==GARDENTOOL_PATH)
                    {
                    if (cloud_index<0 && GardenIce[msovfldi,msovfldj]==0)
                        {
                        if (lmbpressed)
                            gardenmode=GARDENMODE_PATH;
                        if (gardenmode==GARDENMODE_PATH)
                            {
                            // Paths go only on clear fields, so dug soil is left alone. A grown
                            // flower stands on a clear field, so laying a path there removes it.
                            if (GardenFields[msovfldi,msovfldj]==GARDENFIELD_CLEAR)
                                {
                                if (!sfx.isPlaying((int)ENUM.SFX.SFX_GARDENPATH))
                                    sfx.Play((int)ENUM.SFX.SFX_GARDENPATH,false,sfxvol,true);
                                GardenFields[msovfldi,msovfldj]=GARDENFIELD_PATH;
                                dspGardenFields[msovfldi,msovfldj].Enable();
                                GardenFlowers[msovfldi,msovfldj]=-1;
                                dspGardenFlowers[msovfldi,msovfldj].Disable();
                                GardenUpdatePath();
                                // The plan cell mirrors the new path, so the edited layout shows
                                // in the upper plan.
                                if (gardenedit)
                                    {
                                    dspGardenPlan[msovfldi,msovfldj].Enable();
                                    dspGardenPlan[msovfldi,msovfldj].SetSprite("GardenPlanField02");
                                    }
                                }
                            }
                        }
                    } // Path Tool
                else if (gardenactivetool==GARDENTOOL_SPADE && !gardenedit)
                    {
                    if (cloud_index<0 && GardenIce[msovfldi,msovfldj]==0)
                        {
                        if (lmbpressed)
                            gardenmode=GARDENMODE_SPADE;
                        if (gardenmode==GARDENMODE_SPADE)
                            {
                            // Digging turns clear or already-dug fields into soil and removes any
                            // flower, seeded or grown; path fields are unaffected. ResetAlpha
                            // undoes the fade-out that watering leaves on the field sprite.
                            if (GardenFields[msovfldi,msovfldj]==GARDENFIELD_CLEAR
                                || GardenFields[msovfldi,msovfldj]==GARDENFIELD_SOIL)
                                {
                                if (!sfx.isPlaying((int)ENUM.SFX.SFX_GARDENDIG))
                                    sfx.Play((int)ENUM.SFX.SFX_GARDENDIG,false,sfxvol,true);
                                GardenFields[msovfldi,msovfldj]=GARDENFIELD_SOIL;
                                dspGardenFields[msovfldi,msovfldj].Enable();
                                dspGardenFields[msovfldi,msovfldj].SetSprite("GardenSoil");
                                dspGardenFields[msovfldi,msovfldj].ResetAlpha();
                                GardenFlowers[msovfldi,msovfldj]=-1;
                                dspGardenFlowers[msovfldi,msovfldj].Disable();
                                }
                            }
                        }
                    } // Spade Tool
                else if (gardenactivetool>=GARDENTOOL_FLOWER0 && gardenactivetool<=GARDENTOOL_FLOWER5)
                    {
                    if (cloud_index<0 && GardenIce[msovfldi,msovfldj]==0)
                        {
                        if (lmbpressed)
                            gardenmode=gardenactivetool;
                        if (gardenmode==gardenactivetool)
                            {
                            // In play a seed needs empty soil, while in edit mode any field takes
                            // the flower. flower_index is the tool's offset from
                            // GARDENTOOL_FLOWER0.
                            if ((GardenFields[msovfldi,msovfldj]==GARDENFIELD_SOIL
                                && GardenFlowers[msovfldi,msovfldj]<0) || gardenedit)
                                {
                                int flower_index=gardenactivetool-GARDENTOOL_FLOWER0;
                                if (gardenedit)
                                    {
                                    // Edit mode places the finished flower directly: the field
                                    // becomes clear, the flower shows its Grow06 frame, and the
                                    // plan shows the same flower. Example: GARDENTOOL_FLOWER0+3
                                    // gives flower_index 3, Flower03Grow06 and GardenPlanFlower03.
                                    GardenFields[msovfldi,msovfldj]=GARDENFIELD_CLEAR;
                                    dspGardenFields[msovfldi,msovfldj].Disable();
                                    GardenFlowers[msovfldi,msovfldj]=flower_index;
                                    dspGardenFlowers[msovfldi,msovfldj].Enable();
                                    dspGardenFlowers[msovfldi,msovfldj].SetSprite("Flower"+flower_index.ToString("D2")+"Grow06");
                                    dspGardenPlan[msovfldi,msovfldj].Enable();
                                    dspGardenPlan[msovfldi,msovfldj].SetSprite("GardenPlanFlower"+flower_index.ToString("D2"));
                                    }
                                else
                                    {
                                    if (!sfx.isPlaying((int)ENUM.SFX.SFX_GARDENPLANTFLOWERS))
                                        sfx.Play((int)ENUM.SFX.SFX_GARDENPLANTFLOWERS,false,sfxvol,true);
                                    // A seed is stored as flower_index+REGULARFLOWERS so the water
                                    // tool can tell it from a grown flower. AnimInit prepares the
                                    // growth animation here, but only AnimPlay in the water branch
                                    // starts it.
                                    GardenFlowers[msovfldi,msovfldj]=flower_index+REGULARFLOWERS;
                                    dspGardenFlowers[msovfldi,msovfldj].Enable();
                                    dspGardenFlowers[msovfldi,msovfldj].AnimInit("Flower"+flower_index.ToString("D2")+"Grow",
                                        2,0,6,0.3f,ENUM.SAEB.SAEB_STOP);
                                    }
                                }
                            }
                        }
                    } // Flower Tool
                else if (gardenactivetool==GARDENTOOL_WATER && !gardenedit)
                    {
                    if (cloud_index<0 && GardenIce[msovfldi,msovfldj]==0)
                        {
                        if (lmbpressed)
                            gardenmode=GARDENMODE_WATER;
                        if (gardenmode==GARDENMODE_WATER
                            && GardenFields[msovfldi,msovfldj]==GARDENFIELD_SOIL)
                            {
                            int flower_index=GardenFlowers[msovfldi,msovfldj];
                            // Only seeded soil responds to water, meaning flower values from
                            // REGULARFLOWERS up to 2*REGULARFLOWERS-1. Example: a value of
                            // REGULARFLOWERS+2 becomes flower 2.
                            if (flower_index>=REGULARFLOWERS && flower_index<=2*REGULARFLOWERS-1)
                                {
                                if (!sfx.isPlaying((int)ENUM.SFX.SFX_GARDENWATER))
                                    sfx.Play((int)ENUM.SFX.SFX_GARDENWATER,false,sfxvol,true);
                                // Watering subtracts the offset to leave the grown flower and
                                // starts its animation. The field becomes clear while the soil
                                // sprite fades out and disables itself. A clear field with a
                                // flower index is the form GardenCheckForCompletion compares with
                                // the plan.
                                flower_index-=REGULARFLOWERS;
                                GardenFlowers[msovfldi,msovfldj]=flower_index;
                                dspGardenFlowers[msovfldi,msovfldj].AnimPlay();
                                GardenFields[msovfldi,msovfldj]=GARDENFIELD_CLEAR;
                                dspGardenFields[msovfldi,msovfldj].
                                    Fade(1.0f,0.0f,0.4f,ENUM.SAEB.SAEB_DISABLE);
                                }
                            }
                        }
                    } // Water Tool
                }
            }
        else
            gardenmode=GARDENMODE_NONE;
        }
    }

/// <summary>
/// Phase 0 stops the music and slides the popup in, and phase 1 waits for it to settle. Phase 2
/// takes a button; phases 3 and 4 wait for the slide-out before acting on Retry or Skip.
/// </summary>
private void FrameMove_Garden_TimeUp()
    {
    if (phase==0)
        {
        mus.Close(curmusic);
        curmusic=-1;
        InitPopUpGardenTimeUp();
        PopUpSlideIn(false);
        phase++;
        }
    else if (phase==1)
        {
        if (!dspPopUpBG.m_Moving)
            phase++;
        }
    else if (phase==2)
        {
        // Close leaves at once without a slide-out. Retry and Skip slide the popup out first and
        // finish in phase 3 or 4 once dspPopUpBG stops moving.
        if (lmbpressed)
            {
            if (MPointerInSprite(dspPopUpBtnClose))
                {
                sfx.Play((int)ENUM.SFX.SFX_CLICK,false,sfxvol,true);
                FreePopUpGardenTimeUp();
                GardenFree();
                InitMap();
                }
            else if (MPointerInGameButton(dgbPopUpBtnRetry))
                {
                sfx.Play((int)ENUM.SFX.SFX_CLICK,false,sfxvol,true);
                PopUpSlideOut();
                phase=3;
                }
            else if (MPointerInGameButton(dgbPopUpBtnSkipGarden))
                {
                sfx.Play((int)ENUM.SFX.SFX_CLICK,false,sfxvol,true);
                PopUpSlideOut();
                phase=4;
                }
            }
        }
    else if (phase==3)
        {
        if (!dspPopUpBG.m_Moving)
            {
            FreePopUpGardenTimeUp();
            // The current gs, ss and the phase below are stored so play can come back here after
            // the pre-garden popup.
            pregardennextgs=gs;
            pregardennextss=ss;
            // Retry runs the pre-garden popup; closing it resumes at phase 5, which leaves the
            // garden for the map.
            pregardennextphase=5;
            gs=GS.GS_PLAYING;
            ss=SS.SS_PLAYING_PREGARDENPOPUP;
            phase=0;
            }
        }
    else if (phase==4 && !dspPopUpBG.m_Moving)
        {
        // Skip reuses the completion flow, including its level unlock and save.
        FreePopUpGardenTimeUp();
        ss=SS.SS_GARDEN_COMPLETED;
        phase=0;
        }
    else if (phase==5)
        {
        // Phase 5 is the resume point stored in phase 3; it frees the garden and returns to the
        // map.
        GardenFree();
        InitMap();
        }
    }

/// <summary>
/// Phase 0 stops the music and sets a half-second delay. Phase 1 puts the win message on the board
/// and starts its move list, and phase 2 waits for that motion to end. Phase 3 holds the board for
/// MSGDUR or until it is clicked, and phase 4 waits for the slide-out before leaving.
/// </summary>
private void FrameMove_Garden_Completed()
    {
    if (phase==0)
        {
        mus.Close((int)ENUM.MUS.MUS_GARDEN);
        curmusic=-1;
        gptimer=0.5f;
        phase++;
        }
    else if (phase==1)
        {
        gptimer-=dt;
        if (gptimer<=0.0f)
            {
            sfx.Play((int)ENUM.SFX.SFX_LEVELCOMPLETED,false,sfxvol,true);
            dspGardenMessage=SM.CreateSpriteFromAtlas("GardenMsgWin",alInterface,dspGardenMsgBoard.transform,1,0,0);
            dspGardenMsgBoard.MoveListSet(CreateOscillateInListV(dspGardenMsgBoard.transform.localPosition,Vector3.zero,0.3f));
            dspGardenMsgBoard.MoveListExecute(ENUM.SAEB.SAEB_STOP);
            phase++;
            }
        }
    else if (phase==2)
        {
        if (!dspGardenMsgBoard.m_Moving)
            {
            gptimer=MSGDUR;
            phase++;
            }
        }
    else if (phase==3)
        {
        gptimer-=dt;
        // Both timeout and a click on the board start the same slide-out, and phase 4 waits for it
        // to finish.
        if (gptimer<=0.0f || (lmbpressed && MPointerInSprite(dspGardenMsgBoard)))
            {
            dspGardenMsgBoard.MoveListSet(CreateSlideOutListV(dspGardenMsgBoard.transform.localPosition,MSGPOSABOVE,0.2f));
            dspGardenMsgBoard.MoveListExecute(ENUM.SAEB.SAEB_STOP);
            phase++;
            }
        }
    else if (phase==4 && !dspGardenMsgBoard.m_Moving)
        {
        GardenFree();
        // The last garden leads to the game-completed state only while gamecompletedshown is
        // false; after that it returns to the map.
        if (curgarden==NUMSTAGES)
            {
            if (!gamecompletedshown)
                {
                gs=GS.GS_GAMECOMPLETED;
                phase=0;
                }
            else
                InitMap();
            }
        else
            {
            InitMap();
            nextlevelold=nextlevel;
            // Finishing garden g unlocks at least level g*LEVELSPERSTAGE+1, capped at
            // lastdemolevel, and Max keeps any further progress. Example: with curgarden 2 and
            // nextlevel below 2*LEVELSPERSTAGE+1, nextlevel becomes 2*LEVELSPERSTAGE+1.
            nextlevel=Mathf.Max(nextlevel,curgarden*LEVELSPERSTAGE+1);
            if (nextlevel>lastdemolevel)
                nextlevel=lastdemolevel;
            SaveGame();
            // When the level went up, the avatar is placed at the garden's map coordinates and set
            // to move from the garden sprite to the new level's sprite. phase is set to 30 after
            // InitMap, and the return skips anything else.
            if (nextlevel>nextlevelold)
                {
                MapMoveAvatarSrc=dspMapGardens[curgarden].transform.localPosition+MAPAVATAROFFSET;
                MapMoveAvatarDest=dspMapLevels[nextlevel].transform.localPosition+MAPAVATAROFFSET;
                MapMoveAvatarToLevel=true;
                dspMapAvatar.SetPosVec(new Vector3(Gardens[curgarden].MapX,Gardens[curgarden].MapY)*HILOMULT+MAPAVATAROFFSET);
                continuetonextlevel=true;
                phase=30;
                return;
                }
            }
        }
    }

/// <summary>
/// DefaultMaterial is switched before sprite creation: the background uses matSpriteBG and later
/// sprites use matSpriteAction. The board anchor, marker and clear button must exist before
/// GardenReset, and the timer and bar are set last, followed by gs, ss and phase.
/// </summary>
private void GardenInit()
    {
    DefaultMaterial=matSpriteBG;
    dspGardenBG=SM.CreateSprite("BG/GBG",alGarden,AnchorCenterScaled.transform,1024.0f,1024.0f,1,0,0);
    dspGardenBG.SetMasterScale(SCALEONE*HILOMULT);
    AnchorGardenBoard=new GameObject("AnchorGardenBoard");
    AnchorGardenBoard.transform.parent=AnchorCenterScaled.transform;
    AnchorGardenBoard.transform.localPosition=new Vector3(2.0f,-30.0f)*HILOMULT;
    AnchorGardenBoard.transform.localScale=SCALEONE;
    DefaultMaterial=matSpriteAction;
    dspGardenInterfaceUp=SM.CreateSpriteFromAtlas("GardenInterfaceUpLeft",alGarden,AnchorTL.transform,0,0,0);
    dspGardenInterfaceUp.SetPosVec(GARDENIFACEUPPOSLOW);
    dspGardenInterfaceUpRight=SM.CreateSpriteFromAtlas("GardenInterfaceUpRight",alGarden,
        dspGardenInterfaceUp.transform,0,0,0);
    dspGardenInterfaceUpRight.SetPosVec(new Vector3(204.0f,0.0f)*HILOMULT);
    alGarden.BringToFront(dspGardenInterfaceUp);
    SaveGame();
    iceon=Gardens[curgarden].icy;
    cloudson=Gardens[curgarden].cloudy;
    // A path cell shows GardenPlanField02 and a flower cell shows its numbered plan flower; path
    // is checked first. An empty cell still gets a disabled placeholder, so every dspGardenPlan
    // entry exists for edit mode to enable.
    for (int i=0;i<GARDENHF;i++)
        {
        for (int j=0;j<GARDENWF;j++)
            {
            string nm=null;
            if (Gardens[curgarden].ReqFld[i,j]==GARDENFIELD_PATH)
                nm="GardenPlanField02";
            else if (Gardens[curgarden].ReqFlw[i,j]>=0)
                nm="GardenPlanFlower"+Gardens[curgarden].ReqFlw[i,j].ToString("D2");
            else
                {
                dspGardenPlan[i,j]=SM.CreateSpriteFromAtlas("GardenPlanFlower00",alGarden,dspGardenInterfaceUp.transform,0,0,0);
                dspGardenPlan[i,j].SetPosVec(GARDENPLANPOS+i*GARDENPLANADVY+j*GARDENPLANADVX);
                dspGardenPlan[i,j].Disable();
                continue;
                }
            dspGardenPlan[i,j]=SM.CreateSpriteFromAtlas(nm,alGarden,dspGardenInterfaceUp.transform,0,0,0);
            dspGardenPlan[i,j].SetPosVec(GARDENPLANPOS+i*GARDENPLANADVY+j*GARDENPLANADVX);
            }
        }
    dspGardenTimeStripe=SM.CreateSpriteFromAtlas("GardenTimeStripe",alGarden,dspGardenInterfaceUp.transform,2,1.0f,1.0f);
    dspGardenTimeStripe.SetPosVec(new Vector3(605.0f,-74.0f)*HILOMULT);
    dspGardenBtnExit=SM.CreateSpriteFromAtlas("PopUpBtnClose",alGarden,dspGardenInterfaceUp.transform,1,0,0);
    dspGardenBtnExit.SetMasterScale(SCALEONE*0.8f);
    dspGardenBtnExit.SetPosVec(new Vector3(720.0f,-96.0f)*HILOMULT);

    dspGardenInterfaceDown=SM.CreateSpriteFromAtlas("MessageBoard",alGarden,AnchorBL.transform,1,0,0);
    dspGardenInterfaceDown.SetPosVec(GARDENIFACEDOWNPOSHIGH);

    // AnchorGardenTools is the sliding strip that holds every tool. The clear button, marker and
    // arrows are children of the lower interface instead, so they stay in place while the strip
    // slides.
    AnchorGardenTools=new GameObject("AnchorGardenTools");
    AnchorGardenTools.transform.parent=dspGardenInterfaceDown.transform;
    AnchorGardenTools.transform.localPosition=GARDENTOOLSPOS;
    AnchorGardenTools.transform.localScale=SCALEONE;

    dspGardenToolClear=SM.CreateSpriteFromAtlas("GardenToolClear",alGarden,dspGardenInterfaceDown.transform,1,0,0);
    dspGardenToolClear.SetPosVec(new Vector3(-281.0f*HILOMULT,GARDENTOOLSPOS.y));

    dspGardenSelectMarker=SM.CreateSpriteFromAtlas("GardenSelectMarker",alGarden,dspGardenInterfaceDown.transform,1,0,0);
    dspGardenSelectMarker.Disable();
    Breathe(dspGardenSelectMarker);

    // GardenReset uses AnchorGardenBoard, AnchorGardenTools, the marker and the clear button,
    // which is why it runs after they are created.
    GardenReset();

    // The left arrow starts ghosted because GardenReset shows set 0. The arrows sit one spacing
    // left of slot 0 and one spacing right of slot 2.
    dspGardenArrowLeft=SM.CreateSpriteFromAtlas("GardenArrowLeftGhost",alGarden,dspGardenInterfaceDown.transform,1,0,0);
    dspGardenArrowLeft.SetPosVec(GARDENTOOLSPOS-GARDENTOOLSDIST);
    Breathe(dspGardenArrowLeft);

    dspGardenArrowRight=SM.CreateSpriteFromAtlas("GardenArrowRight",alGarden,dspGardenInterfaceDown.transform,1,0,0);
    dspGardenArrowRight.SetPosVec(GARDENTOOLSPOS+3.0f*GARDENTOOLSDIST);
    Breathe(dspGardenArrowRight);

    alGarden.BringToFront(dspGardenSelectMarker);

    dspGardenMsgBoard=SM.CreateSpriteFromAtlas("MessageBoard",alInterface,AnchorCenterScaled.transform,1,0,0);
    dspGardenMsgBoard.SetPosVec(MSGPOSABOVE);

    gardentime=GARDENTIME;

    gardentimer=gardentime;

    GardenUpdateTimeBar();

    gs=GS.GS_GARDEN;
    ss=SS.SS_GARDEN_PREPARE;
    phase=0;
    }

/// <summary>
/// The three garden atlases are cleared and every garden sprite reference is nulled. GardenReset
/// creates field, flower and tool sprites only for null slots, so this makes the next GardenInit
/// build fresh ones.
/// </summary>
private void GardenFree()
    {
    alGarden.Clear();
    alGardenIce.Clear();
    alGardenClouds.Clear();

    dspGardenBG=null;
    dspGardenInterfaceUp=null;
    dspGardenInterfaceUpRight=null;
    dspGardenTimeStripe=null;
    dspGardenBtnExit=null;
    dspGardenInterfaceDown=null;
    for (int i=0;i<GARDENHF;i++)
        {
        for (int j=0;j<GARDENWF;j++)
            {
            dspGardenFields[i,j]=null;
            dspGardenFlowers[i,j]=null;
            dspGardenPlan[i,j]=null;
            dspGardenIce[i,j]=null;
            }
        }
    dspGardenToolClear=null;
    for (int i=0;i<GARDENNUMTOOLS;i++)
        dspGardenTools[i]=null;
    dspGardenSelectMarker=null;
    dspGardenArrowLeft=null;
    dspGardenArrowRight=null;

    // The two anchors are plain GameObjects, so they are destroyed directly rather than through an
    // atlas.
    Destroy(AnchorGardenTools.gameObject);
    AnchorGardenTools=null;
    Destroy(AnchorGardenBoard.gameObject);
    AnchorGardenBoard=null;
    // The message board is on the interface atlas, which the garden does not clear; its message
    // goes with it.
    SM.DestroySprite(dspGardenMsgBoard);
    dspGardenMsgBoard=null;
    dspGardenMessage=null;

    // Cloud records are dropped along with their atlas, so the next garden starts with no clouds.
    gardenclouds.Clear();
    }

private void GardenReset()
    {
    for (int i=0;i<GARDENHF;i++)
        {
        for (int j=0;j<GARDENWF;j++)
            {
            // In play every field starts clear and flowerless. In edit mode the required layout is
            // loaded into the working arrays and drawn; path sprites get a placeholder that
            // GardenUpdatePath then corrects.
            GardenFields[i,j]=GARDENFIELD_CLEAR;
            GardenFlowers[i,j]=-1;
            if (dspGardenFields[i,j]==null)
                {
                dspGardenFields[i,j]=SM.CreateSpriteFromAtlas("GardenSoil",alGarden,AnchorGardenBoard.transform,1,0,0);
                dspGardenFields[i,j].SetPosVec(GardenBoardCor2FldPos(i,j));
                }
            // ResetAlpha undoes the fade that watering leaves on reused field sprites.
            dspGardenFields[i,j].ResetAlpha();
            dspGardenFields[i,j].Disable();
            if (dspGardenFlowers[i,j]==null)
                {
                dspGardenFlowers[i,j]=SM.CreateSpriteFromAtlas("Flower00Grow00",alGarden,AnchorGardenBoard.transform,1,0,0);
                dspGardenFlowers[i,j].SetPosVec(GardenBoardCor2FldPos(i,j));
                }
            dspGardenFlowers[i,j].Disable();
            if (gardenedit)
                {
                GardenFields[i,j]=Gardens[curgarden].ReqFld[i,j];
                if (GardenFields[i,j]==GARDENFIELD_PATH)
                    {
                    dspGardenFields[i,j].Enable();
                    dspGardenFields[i,j].SetSprite("GardenPath00");
                    }
                GardenFlowers[i,j]=Gardens[curgarden].ReqFlw[i,j];
                if (GardenFlowers[i,j]>=0)
                    {
                    dspGardenFlowers[i,j].Enable();
                    dspGardenFlowers[i,j].SetSprite("Flower"+GardenFlowers[i,j].ToString("D2")+"Grow06");
                    }
                }
            GardenIce[i,j]=0;
            }
        }
    if (gardenedit)
        GardenUpdatePath();
    // Tool sprites are created once per slot and then only reset to their own image, placed
    // GARDENTOOLSDIST apart within the strip.
    for (int i=0;i<GARDENNUMTOOLS;i++)
        {
        if (dspGardenTools[i]==null)
            {
            dspGardenTools[i]=SM.CreateSpriteFromAtlas("GardenTool"+i.ToString("D2"),alGarden,AnchorGardenTools.transform,1,0,0);
            dspGardenTools[i].SetPosVec(GARDENTOOLSDIST*i);
            }
        else
            dspGardenTools[i].SetSprite("GardenTool"+i.ToString("D2"));
        }
    // The strip returns to slot 0 to match gardenactiveset 0. GardenSetMarker runs after the move
    // because it adds the anchor position.
    AnchorGardenTools.transform.localPosition=GARDENTOOLSPOS;
    GardenToolsSetAlpha();
    gardenactiveset=0;
    gardenactivetool=GARDENTOOL_PATH;
    GardenSetMarker();
    gardenmode=GARDENMODE_NONE;
    swipingcloud=-1;
    // The first ice and cloud events come after a random delay within their configured ranges.
    icetimer=Random.Range(iceintervalmin,iceintervalmax);
    cloudstimer=Random.Range(cloudsintervalmin,cloudsintervalmax);
    }

/// <summary>
/// Tool sprites are children of the sliding anchor, while the marker belongs to the lower
/// interface. A tool's marker position is therefore its local position plus the anchor offset, and
/// a negative index uses the clear button's position.
/// </summary>
private void GardenSetMarker()
    {
    dspGardenSelectMarker.Enable();
    if (gardenactivetool<0)
        dspGardenSelectMarker.SetPosVec(dspGardenToolClear.transform.localPosition);
    else
        dspGardenSelectMarker.SetPosVec(dspGardenTools[gardenactivetool].transform.localPosition+AnchorGardenTools.transform.localPosition);
    }

/// <summary>
/// The visible window runs from GARDENTOOLSPOS.x to two spacings right of it, slots 0 to 2. Tools
/// inside are opaque, and tools outside fade linearly to zero over half a field width. Example: a
/// tool a quarter field width past slot 2 gets alpha 0.5.
/// </summary>
private void GardenToolsSetAlpha()
    {
    for (int i=0;i<GARDENNUMTOOLS;i++)
        {
        float x=AnchorGardenTools.transform.localPosition.x+dspGardenTools[i].transform.localPosition.x;
        float dist,alpha;
        if (x<GARDENTOOLSPOS.x)
            {
            dist=GARDENTOOLSPOS.x-x;
            if (dist>GARDENFIELDW/2.0f)
                alpha=0.0f;
            else
                alpha=1.0f-dist/(GARDENFIELDW/2.0f);
            }
        else if (x>GARDENTOOLSPOS.x+2.0f*GARDENTOOLSDIST.x)
            {
            dist=x-(GARDENTOOLSPOS.x+2.0f*GARDENTOOLSDIST.x);
            if (dist>GARDENFIELDW/2.0f)
                alpha=0.0f;
            else
                alpha=1.0f-dist/(GARDENFIELDW/2.0f);
            }
        else
            alpha=1.0f;
        dspGardenTools[i].SetAlpha(alpha);
        }
    }

private void GardenUpdatePath()
    {
    int path_sprite;
    // path_dir holds the path neighbours in order up (i-1), right (j+1), down (i+1) and left
    // (j-1). GardenFieldExists keeps edge cells from reading outside the grid.
    bool[] path_dir=new bool[4];
    for (int i=0;i<GARDENHF;i++)
        {
        for (int j=0;j<GARDENWF;j++)
            {
            if (GardenFields[i,j]==GARDENFIELD_PATH)
                {
                path_sprite=0;
                for (int k=0;k<4;k++)
                    path_dir[k]=false;
                if (GardenFieldExists(i-1,j) && GardenFields[i-1,j]==GARDENFIELD_PATH)
                    path_dir[0]=true;
                if (GardenFieldExists(i,j+1) && GardenFields[i,j+1]==GARDENFIELD_PATH)
                    path_dir[1]=true;
                if (GardenFieldExists(i+1,j) && GardenFields[i+1,j]==GARDENFIELD_PATH)
                    path_dir[2]=true;
                if (GardenFieldExists(i,j-1) && GardenFields[i,j-1]==GARDENFIELD_PATH)
                    path_dir[3]=true;

                // Traced sprite choice: 0 vertical, 1 horizontal, 2 down-left, 3 up-left, 4
                // up-right, 5 right-down, 6 up-left-right, 7 up-right-down, 8 right-down-left, 9
                // up-left-down, 10 all four. A lone end takes the straight piece along its
                // neighbour, and a path with no neighbours uses 0.
                if (path_dir[0])
                    {
                    path_sprite=0;
                    if (path_dir[3])
                        {
                        path_sprite=3;
                        if (path_dir[1])
                            {
                            path_sprite=6;
                            if (path_dir[2])
                                path_sprite=10;
                            }
                        else if (path_dir[2])
                            path_sprite=9;
                        }
                    else if (path_dir[1])
                        {
                        path_sprite=4;
                        if (path_dir[2])
                            path_sprite=7;
                        }
                    }
                else if (path_dir[1])
                    {
                    path_sprite=1;
                    if (path_dir[2])
                        {
                        path_sprite=5;
                        if (path_dir[3])
                            path_sprite=8;
                        }
                    }
                else if (path_dir[2])
                    {
                    if (path_dir[3])
                        path_sprite=2;
                    }
                else if (path_dir[3])
                    path_sprite=1;

                dspGardenFields[i,j].SetSprite("GardenPath"+path_sprite.ToString("D2"));
                }
            }
        }
    }

/// <summary>
/// Both arrays must match the plan exactly. Unwatered seeds (flower values offset by REGULARFLOWERS
/// on soil), leftover soil, extra paths or unplanned flowers all fail the check.
/// </summary>
private bool GardenCheckForCompletion()
    {
    for (int i=0;i<GARDENHF;i++)
        {
        for (int j=0;j<GARDENWF;j++)
            {
            if (GardenFields[i,j]!=Gardens[curgarden].ReqFld[i,j])
                return false;
            if (GardenFlowers[i,j]!=Gardens[curgarden].ReqFlw[i,j])
                return false;
            }
        }
    return true;
    }

private void GardenUpdateTimeBar()
    {
    // The stripe width is the remaining fraction times GARDENTIMEBARW, clamped so a timer that
    // went below zero on the last frame gives an empty bar. Example: 30 of 120 seconds left gives
    // 0.25*GARDENTIMEBARW.
    float r=gardentimer/gardentime;
    r=Mathf.Clamp01(r);
    dspGardenTimeStripe.SetScale(new Vector3(r*GARDENTIMEBARW,1.0f));
    }

private void GardenHandleIce()
    {
    if (iceon)
        {
        icetimer-=dt;
        if (icetimer<=0.0f)
            {
            // The next interval is drawn before placement, so ice keeps being attempted on
            // schedule even when the grid is full.
            icetimer=Random.Range(iceintervalmin,iceintervalmax);
            int hi;
            int wi;
            // The loop retries random cells until it finds one with no ice; once every cell is
            // frozen, no more ice forms.
            int icefree=0;
            foreach (int ice in GardenIce)
                if (ice==0) icefree++;
            while (icefree>0)
                {
                hi=Random.Range(0,GARDENHF);
                wi=Random.Range(0,GARDENWF);
                if (GardenIce[hi,wi]==0)
                    {
                    // New ice starts at GARDENICESTRENGTH, matching the Ice image used for that
                    // level. It is parented to the board at the field's position and fades in; the
                    // break ends the search after one cell.
                    GardenIce[hi,wi]=GARDENICESTRENGTH;
                    dspGardenIce[hi,wi]=SM.CreateSpriteFromAtlas("Ice"+GARDENICESTRENGTH,alGardenIce,AnchorGardenBoard.transform,1,0,0);
                    dspGardenIce[hi,wi].SetPosVec(GardenBoardCor2FldPos(hi,wi));
                    dspGardenIce[hi,wi].Fade(0.0f,1.0f,0.3f,ENUM.SAEB.SAEB_STOP);
                    sfx.Play((int)ENUM.SFX.SFX_ICEFORMING,false,sfxvol,true);
                    break;
                    }
                }
            }
        }
    }
}
