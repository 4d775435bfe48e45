/*
 * Builds and tears down the popup screens for settings, pre-level, level-complete and
 * out-of-moves, all drawn on one shared background. Each Init method calls InitPopUpBG first, then
 * creates atlas sprites, digit counters and buttons parented under dspPopUpBG. Each one is
 * positioned by a design-space offset multiplied by HILOMULT. Each Free method calls FreePopUpBG,
 * calls Free on its buttons, destroys a few extra objects, and nulls the rest of its fields. The
 * three settings variants share the title, music and sound fields, and their Free methods null
 * those fields so the next Init recreates them. The pre-level and out-of-moves popups count the
 * current level's goals and centre one icon per goal in a horizontal row.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameController : MonoBehaviour {
    /***** Popup Setting Functions *****/

    private void InitPopUpMMSettings() {
        // InitPopUpBG has to run first, because every sprite below reads dspPopUpBG.transform as
        // its parent.
        InitPopUpBG();

        dspPopUpTextSettings = SM.CreateSpriteFromAtlas("PopUpTextSettings", alPopUp, dspPopUpBG.transform);
        dspPopUpTextSettings.SetMasterScale(SCALEONE * 1.33f);
        // The whole offset vector is multiplied by HILOMULT, so x and y scale together; if
        // HILOMULT were 2, (0, 250) would land at (0, 500).
        dspPopUpTextSettings.SetPosVec(new Vector3(0, 250f) * HILOMULT);

        dspPopUpBtnMusic = SM.CreateSpriteFromAtlas("PopUpBtnMusic", alPopUp, dspPopUpBG.transform);
        dspPopUpBtnMusic.SetPosVec(new Vector3(-130f, 80f) * HILOMULT);
        dspPopUpBtnSound = SM.CreateSpriteFromAtlas("PopUpBtnSound", alPopUp, dspPopUpBG.transform);
        dspPopUpBtnSound.SetPosVec(new Vector3(130f, 80f) * HILOMULT);

        // The off marker is a child of the music button, so its (3, 8) offset is relative to that
        // button and not to the background.
        dspPopUpMusicOff = SM.CreateSpriteFromAtlas("PopUpSoundMusicOff", alPopUp, dspPopUpBtnMusic.transform);
        dspPopUpMusicOff.SetPosVec(new Vector3(3f, 8f) * HILOMULT);
        // The marker is visible only while music is off, and it reflects musicon only as it stood
        // when this method ran; nothing here updates it later.
        if (musicon) {
            dspPopUpMusicOff.Disable();
        }
        dspPopUpSoundOff = SM.CreateSpriteFromAtlas("PopUpSoundMusicOff", alPopUp, dspPopUpBtnSound.transform);
        dspPopUpSoundOff.SetPosVec(new Vector3(3f, 8f) * HILOMULT);
        if (sfxon) {
            dspPopUpSoundOff.Disable();
        }

        dgbPopUpBtnHTP = CreateGameButton("PopUpBtnHTP", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(0f, -80f) * HILOMULT);
        dgbPopUpBtnHTP.Breathe();

        // The red button at y -250 fills the slot that the map variant uses for main menu and the
        // in-game variant uses for quit level.
        dgbPopUpBtnExitGame = CreateGameButton("PopUpBtnExitGame", "ButtonRed", alPopUp, dspPopUpBG.transform, new Vector3(0f, -250f) * HILOMULT);
        dgbPopUpBtnExitGame.Breathe();
    }

    /// <summary>
    /// Both buttons must still be set when this runs, because Free is called on them without a null
    /// check; the sprite fields are only nulled here.
    /// </summary>
    private void FreePopUpMMSettings() {
        FreePopUpBG();

        dspPopUpTextSettings = null;
        dspPopUpBtnMusic = null;
        dspPopUpBtnSound = null;
        dspPopUpMusicOff = null;
        dspPopUpSoundOff = null;

        dgbPopUpBtnHTP.Free();
        dgbPopUpBtnHTP = null;
        dgbPopUpBtnExitGame.Free();
        dgbPopUpBtnExitGame = null;
    }

    /// <summary>
    /// Unlike the main-menu variant, each shared element is created only if its field is null, so a
    /// value still set from an earlier build is reused instead of replaced.
    /// </summary>
    private void InitPopUpMapSettings() {
        InitPopUpBG();

        if (dspPopUpTextSettings == null) {
            dspPopUpTextSettings = SM.CreateSpriteFromAtlas("PopUpTextSettings", alPopUp, dspPopUpBG.transform);
            dspPopUpTextSettings.SetMasterScale(SCALEONE * 1.33f);
            dspPopUpTextSettings.SetPosVec(new Vector3(0, 250f) * HILOMULT);
        }
        if (dspPopUpBtnMusic == null) {
            dspPopUpBtnMusic = SM.CreateSpriteFromAtlas("PopUpBtnMusic", alPopUp, dspPopUpBG.transform);
            dspPopUpBtnMusic.SetPosVec(new Vector3(-130f, 80f) * HILOMULT);
        }
        if (dspPopUpBtnSound == null) {
            dspPopUpBtnSound = SM.CreateSpriteFromAtlas("PopUpBtnSound", alPopUp, dspPopUpBG.transform);
            dspPopUpBtnSound.SetPosVec(new Vector3(130f, 80f) * HILOMULT);
        }

        if (dspPopUpMusicOff == null) {
            // Parents to dspPopUpBtnMusic, which the block above guarantees is non-null at this
            // point.
            dspPopUpMusicOff = SM.CreateSpriteFromAtlas("PopUpSoundMusicOff", alPopUp, dspPopUpBtnMusic.transform);
            dspPopUpMusicOff.SetPosVec(new Vector3(3f, 8f) * HILOMULT);
            if (musicon) {
                dspPopUpMusicOff.Disable();
            }
        }
        if (dspPopUpSoundOff == null) {
            dspPopUpSoundOff = SM.CreateSpriteFromAtlas("PopUpSoundMusicOff", alPopUp, dspPopUpBtnSound.transform);
            dspPopUpSoundOff.SetPosVec(new Vector3(3f, 8f) * HILOMULT);
            if (sfxon) {
                dspPopUpSoundOff.Disable();
            }
        }

        // The how-to-play button has no null check, so any previous value in dgbPopUpBtnHTP is
        // replaced rather than reused.
        dgbPopUpBtnHTP = CreateGameButton("PopUpBtnHTP", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(0f, -80f) * HILOMULT);
        dgbPopUpBtnHTP.Breathe();
        if (dgbPopUpBtnMainMenu == null) {
            dgbPopUpBtnMainMenu = CreateGameButton("PopUpBtnMainMenu", "ButtonRed", alPopUp, dspPopUpBG.transform, new Vector3(0f, -250f) * HILOMULT);
            dgbPopUpBtnMainMenu.Breathe();
        }
    }

    /// <summary>
    /// Expects both dgbPopUpBtnHTP and dgbPopUpBtnMainMenu to be set, since Free is called on each
    /// without a check.
    /// </summary>
    private void FreePopUpMapSettings() {
        FreePopUpBG();

        dspPopUpTextSettings = null;
        dspPopUpBtnMusic = null;
        dspPopUpBtnSound = null;
        dspPopUpMusicOff = null;
        dspPopUpSoundOff = null;

        dgbPopUpBtnHTP.Free();
        dgbPopUpBtnHTP = null;
        dgbPopUpBtnMainMenu.Free();
        dgbPopUpBtnMainMenu = null;
    }

    /// <summary>
    /// Builds the same layout as the map variant; only the red bottom button differs.
    /// </summary>
    private void InitPopUpInGameSettings() {
        InitPopUpBG();

        if (dspPopUpTextSettings == null) {
            dspPopUpTextSettings = SM.CreateSpriteFromAtlas("PopUpTextSettings", alPopUp, dspPopUpBG.transform);
            dspPopUpTextSettings.SetMasterScale(SCALEONE * 1.33f);
            dspPopUpTextSettings.SetPosVec(new Vector3(0, 250f) * HILOMULT);
        }
        if (dspPopUpBtnMusic == null) {
            dspPopUpBtnMusic = SM.CreateSpriteFromAtlas("PopUpBtnMusic", alPopUp, dspPopUpBG.transform);
            dspPopUpBtnMusic.SetPosVec(new Vector3(-130f, 80f) * HILOMULT);
        }
        if (dspPopUpBtnSound == null) {
            dspPopUpBtnSound = SM.CreateSpriteFromAtlas("PopUpBtnSound", alPopUp, dspPopUpBG.transform);
            dspPopUpBtnSound.SetPosVec(new Vector3(130f, 80f) * HILOMULT);
        }

        if (dspPopUpMusicOff == null) {
            dspPopUpMusicOff = SM.CreateSpriteFromAtlas("PopUpSoundMusicOff", alPopUp, dspPopUpBtnMusic.transform);
            dspPopUpMusicOff.SetPosVec(new Vector3(3f, 8f) * HILOMULT);
            if (musicon) {
                dspPopUpMusicOff.Disable();
            }
        }
        if (dspPopUpSoundOff == null) {
            dspPopUpSoundOff = SM.CreateSpriteFromAtlas("PopUpSoundMusicOff", alPopUp, dspPopUpBtnSound.transform);
            dspPopUpSoundOff.SetPosVec(new Vector3(3f, 8f) * HILOMULT);
            if (sfxon) {
                dspPopUpSoundOff.Disable();
            }
        }

        dgbPopUpBtnHTP = CreateGameButton("PopUpBtnHTP", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(0f, -80f) * HILOMULT);
        dgbPopUpBtnHTP.Breathe();

        if (dgbPopUpBtnQuitLevel == null) {
            dgbPopUpBtnQuitLevel = CreateGameButton("PopUpBtnQuitLevel", "ButtonRed", alPopUp, dspPopUpBG.transform, new Vector3(0f, -250f) * HILOMULT);
            dgbPopUpBtnQuitLevel.Breathe();
        }
    }

    /// <summary>
    /// Both buttons must be non-null here, because each gets a Free call without a check.
    /// </summary>
    private void FreePopUpInGameSettings() {
        FreePopUpBG();

        dspPopUpTextSettings = null;
        dspPopUpBtnMusic = null;
        dspPopUpBtnSound = null;
        dspPopUpMusicOff = null;
        dspPopUpSoundOff = null;

        dgbPopUpBtnQuitLevel.Free();
        dgbPopUpBtnQuitLevel = null;
        dgbPopUpBtnHTP.Free();
        dgbPopUpBtnHTP = null;
    }

    /***** Popup Level Functions *****/

    private void InitPopUpPreLevel() {
        // Builds the level bar and number, the three star slots, the best score, the goal row and
        // the play button.
        InitPopUpBG();

        dspPopUpLevelBar = SM.CreateSpriteFromAtlas("PopUpLevelBar", alPopUp, dspPopUpBG.transform);
        dspPopUpLevelBar.SetMasterScale(SCALEONE * 1.33f);
        dspPopUpLevelBar.SetPosVec(new Vector3(-5f, 397f) * HILOMULT);

        // The level number is parented to the level bar, so its (100, 3) offset is relative to the
        // bar; it shows curlevel in three digits.
        nPopUpLevel = CreateNumber(3, "Digit_Level_PopUp_", alPopUp, new Vector3(100f, 3f) * HILOMULT, curlevel, dspPopUpLevelBar.transform, -0.5f);
        nPopUpLevel.name = "nPopUpLevel";
        nPopUpLevel.SetMasterScale(SCALEONE * 0.752f);

        // Each filled star is a child of its empty star, so it takes that star's position and
        // rotation from POPUPSTARCOORDS and POPUPSTARROT; filled stars start disabled and are
        // switched on from levelstars further down.
        for (int a = 0; a < 3; a++) {
            dspPopUpStarEmpty[a] = SM.CreateSpriteFromAtlas("PopUpStarEmpty", alPopUp, dspPopUpBG.transform);
            dspPopUpStarEmpty[a].SetPosVec(POPUPSTARCOORDS[a] * HILOMULT);
            dspPopUpStarEmpty[a].SetRotation(POPUPSTARROT[a]);

            dspPopUpStar[a] = SM.CreateSpriteFromAtlas("PopUpStar", alPopUp, dspPopUpStarEmpty[a].transform);
            dspPopUpStar[a].Disable();
        }

        dspPopUpTextScore = SM.CreateSpriteFromAtlas("PopUpTextScore", alPopUp, dspPopUpBG.transform);
        dspPopUpTextScore.SetPosVec(new Vector3(-100f, 87) * HILOMULT);
        // The label's localPosition already includes HILOMULT, so only the extra 200 is scaled;
        // both objects share dspPopUpBG as parent, so their local positions are in the same frame.
        nPopUpScore = CreateNumber(MAXSCOREDIGITS, "Digit_Needed_", alPopUp, dspPopUpTextScore.transform.localPosition + new Vector3(200f, 0f) * HILOMULT, levelscores[curlevel], dspPopUpBG.transform, -0.5f);
        nPopUpScore.name = "nPopUpScore";
        // A stored score of 0 hides both the label and the number.
        if (levelscores[curlevel] == 0) {
            dspPopUpTextScore.Disable();
            nPopUpScore.Disable();
        }

        dspPopUpGoals = SM.CreateSpriteFromAtlas("PopUpStand", alPopUp, dspPopUpBG.transform);
        dspPopUpGoals.name = "spPopUpGoals";
        dspPopUpGoals.SetPosVec(new Vector3(0f, -92f) * HILOMULT);

        dspPopUpGoalsTitle = SM.CreateSpriteFromAtlas("PopUpGoalsTitle", alPopUp, dspPopUpBG.transform);
        dspPopUpGoalsTitle.SetMasterScale(SCALEONE * 1.33f);
        dspPopUpGoalsTitle.SetPosVec(new Vector3(0f, -133f) * HILOMULT);

        // step is the next free slot in dspPopUpReqRes and is shared by the flower, jelly and bug
        // icons.
        int step = 0;
        bool multipleflowertypes = false;
        numreqres = 0;
        // In this counting pass, every key in the regular flower set collapses into a single icon,
        // and each other key counts as one; keys whose sets are regular, regular and rock give
        // numreqres = 2.
        foreach (KeyValuePair<int, int> element in Levels[curlevel].GoalRequireResource) {
            if (FlowerSet(element.Key) == FLOWERSET_REGULAR) {
                if (!multipleflowertypes) {
                    multipleflowertypes = true;
                    numreqres++;
                }
            } else {
                numreqres++;
            }
        }

        // totalpages is the number of icons in the row: the resource icons plus one each for the
        // jelly and bug goals.
        int totalpages = numreqres;
        totalpages += (Levels[curlevel].GoalClearJelly) ? 1 : 0;
        totalpages += (Levels[curlevel].GoalRemoveBugs) ? 1 : 0;

        // Centres the row on (0, -42). The first icon sits (totalpages - 1) / 2 spacings to the
        // left, using float division: with 3 icons it starts one spacing left and ends one spacing
        // right; with 2 icons it starts half a spacing left.
        Vector3 sppospopupreqres = (new Vector3(0f, -42f) - (totalpages - 1) / 2f*POPUPREQRESSPACING) * HILOMULT;
        if (numreqres > 0) {
            // Resetting the flag makes the second pass emit the flowers icon only for the first
            // regular key, which matches the counting pass above.
            multipleflowertypes = false;
            foreach (KeyValuePair<int, int> element in Levels[curlevel].GoalRequireResource) {
                string path = string.Empty;
                if (FlowerSet(element.Key) == FLOWERSET_REGULAR) {
                    if (!multipleflowertypes) {
                        multipleflowertypes = true;
                        path = "PopUpLevelGoal_Flowers";
                    } else {
                        // continue also skips step++, so later regular keys leave no gap in the
                        // row.
                        continue;
                    }
                } else {
                    if (FlowerSet(element.Key) == FLOWERSET_ROCK) {
                        path = "PopUpLevelGoal_Rock";
                    } else if (FlowerSet(element.Key) == FLOWERSET_SPADE) {
                        path = "PopUpLevelGoal_Spade";
                    } else if (FlowerSet(element.Key) == FLOWERSET_WATER) {
                        path = "PopUpLevelGoal_Water";
                    }
                }
                // step must stay below the length of dspPopUpReqRes; the Free methods clear six
                // slots.
                dspPopUpReqRes[step] = SM.CreateSpriteFromAtlas(path, alPopUp, dspPopUpBG.transform);
                dspPopUpReqRes[step].name = "spPopUpReqRes" + step;
                dspPopUpReqRes[step].SetPosVec(sppospopupreqres);

                sppospopupreqres += POPUPREQRESSPACING*HILOMULT;
                step++;
            }
        }
        // The jelly and bug icons carry on the same row after the resource icons, using the same
        // spacing.
        if (Levels[curlevel].GoalClearJelly) {
            dspPopUpReqRes[step] = SM.CreateSpriteFromAtlas("PopUpLevelGoal_Jelly", alPopUp, dspPopUpBG.transform);
            dspPopUpReqRes[step].name = "spPopUpReqRes" + step;
            dspPopUpReqRes[step].SetPosVec(sppospopupreqres);
            sppospopupreqres += POPUPREQRESSPACING * HILOMULT;
            step++;
        }
        if (Levels[curlevel].GoalRemoveBugs) {
            dspPopUpReqRes[step] = SM.CreateSpriteFromAtlas("PopUpLevelGoal_Bugs", alPopUp, dspPopUpBG.transform);
            dspPopUpReqRes[step].name = "spPopUpReqRes" + step;
            dspPopUpReqRes[step].SetPosVec(sppospopupreqres);
            sppospopupreqres += POPUPREQRESSPACING * HILOMULT;
            step++;
        }

        // Star a is lit when a + 1 <= levelstars. With 2 stars, indices 0 and 1 light and index 2
        // stays dark; with 0 none light; any value of 3 or more lights all three.
        for (int a = 0; a < 3; a++) {
            if (a + 1 <= levelstars[curlevel]) {
                dspPopUpStar[a].Enable();
            } else {
                dspPopUpStar[a].Disable();
            }
        }

        dgbPopUpBtnPlay = CreateGameButton("PopUpBtnPlay", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(0f, -267f) * HILOMULT);
        dgbPopUpBtnPlay.Breathe();
    }

    /// <summary>
    /// The star arrays are not cleared here; the next InitPopUpPreLevel or InitPopUpLevelComplete
    /// overwrites all three slots.
    /// </summary>
    private void FreePopUpPreLevel() {
        FreePopUpBG();
        
        dspPopUpLevelBar = null;
        nPopUpLevel = null;
        dspPopUpTextScore = null;
        nPopUpScore = null;
        dspPopUpGoals = null;
        dspPopUpGoalsTitle = null;

        // All six slots are nulled, whatever number of icons the popup actually used.
        for (int a = 0; a < 6; a++) {
            dspPopUpReqRes[a] = null;
        }

        dgbPopUpBtnPlay.Free();
        dgbPopUpBtnPlay = null;
    }

    private void InitPopUpLevelComplete() {
        InitPopUpBG();

        dspPopUpLevelBar = SM.CreateSpriteFromAtlas("PopUpLevelBar", alPopUp, dspPopUpBG.transform);
        // Unlike the pre-level popup, no master scale is applied to the bar here.
        dspPopUpLevelBar.SetPosVec(new Vector3(-5f, 397f)*HILOMULT);

        nPopUpLevel = CreateNumber(3, "Digit_Level_PopUp_", alPopUp, new Vector3(100f, 3f) * HILOMULT, curlevel, dspPopUpLevelBar.transform, -0.5f);
        nPopUpLevel.name = "nPopUpLevel";
        nPopUpLevel.SetMasterScale(SCALEONE * 0.752f);

        for (int a = 0; a < 3; a++) {
            dspPopUpStarEmpty[a] = SM.CreateSpriteFromAtlas("PopUpStarEmpty", alPopUp, dspPopUpBG.transform);
            dspPopUpStarEmpty[a].SetPosVec(POPUPSTARCOORDS[a]*HILOMULT);
            dspPopUpStarEmpty[a].SetRotation(POPUPSTARROT[a]);

            dspPopUpStar[a] = SM.CreateSpriteFromAtlas("PopUpStar", alPopUp, dspPopUpStarEmpty[a].transform);
            dspPopUpStar[a].Disable();
        }

        dspPopUpGoals = SM.CreateSpriteFromAtlas("PopUpStand", alPopUp, dspPopUpBG.transform);
        dspPopUpGoals.name = "spPopUpFrameCollected";
        dspPopUpGoals.SetPosVec(new Vector3(0f, 12f) * HILOMULT);

        // Counts the regular flowers that the current level includes, so the collected row can be
        // centred.
        int totalcontained = 0;
        for (int flower = 0; flower < REGULARFLOWERS; flower++) {
            if (Levels[curlevel].IncludeFlowers[flower]) {
                totalcontained++;
            }
        }

        // Uses the same centring as the goal row, around (0, 65) with POPUPCOLLECTEDSPACING; four
        // included flowers put the first one 1.5 spacings left of centre.
        Vector3 sppospopupcollected = (new Vector3(0f, 65f) - (totalcontained - 1) / 2f * POPUPCOLLECTEDSPACING)*HILOMULT;

        for (int flower = 0; flower < REGULARFLOWERS; flower++) {
            if (Levels[curlevel].IncludeFlowers[flower]) {
                // Slots are indexed by flower number, not by position in the row, so slots for
                // excluded flowers are left untouched; flower 3 uses sprite "Flower03".
                dspPopUpCollected[flower] = SM.CreateSpriteFromAtlas(string.Format("Flower{0:d2}", flower), alPopUp, dspPopUpBG.transform, 2, 0.5f);
                dspPopUpCollected[flower].SetMasterScale(POPUPREQRESSCALE);
                dspPopUpCollected[flower].name = "spPopUpCollected" + flower;
                dspPopUpCollected[flower].SetPosVec(sppospopupcollected);

                sppospopupcollected += POPUPCOLLECTEDSPACING * HILOMULT;

                // Each count is a child of its flower sprite and sits 55 design units below it; it
                // shows CollectedFlowers for that flower in three digits.
                nPopUpCollected[flower] = CreateNumber(3, "Digit_Needed_", alPopUp, new Vector3(0, -55f) * HILOMULT, CollectedFlowers[flower], dspPopUpCollected[flower].transform, -0.5f);
                nPopUpCollected[flower].name = "nPopUpCollected[" + flower + "]";
                nPopUpCollected[flower].SetScale(SCALEONE * 0.7f);
            }
        }

        dspPopUpTextScore = SM.CreateSpriteFromAtlas("PopUpTextScore", alPopUp, dspPopUpBG.transform);
        dspPopUpTextScore.SetMasterScale(SCALEONE * 1.33f);
        dspPopUpTextScore.SetPosVec(new Vector3(-150f, -135f) * HILOMULT);
        // Sits 240 design units right of the score label and is created with the value 0 rather
        // than a stored score.
        nPopUpScore = CreateNumber(MAXSCOREDIGITS, "Digit_Needed_", alPopUp, dspPopUpTextScore.transform.localPosition + new Vector3(240f, 0f) * HILOMULT, 0, dspPopUpBG.transform, -0.5f);
        nPopUpScore.name = "nPopUpScore";

        // The retry arrow is a plain sprite with a fixed scale, not a game button, so no Breathe
        // is started for it.
        dspPopUpBtnArrowRetry = SM.CreateSpriteFromAtlas("PopUpBtnArrowRetry", alPopUp, dspPopUpBG.transform);
        dspPopUpBtnArrowRetry.SetPosVec(new Vector3(-180f, -300f) * HILOMULT);
        dspPopUpBtnArrowRetry.SetScale(BREATHINGSMALLSCALE);

        dgbPopUpBtnNext = CreateGameButton("PopUpBtnNext", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(90f, -300f) * HILOMULT);
        dgbPopUpBtnNext.Breathe();
    }

    /// <summary>
    /// Besides nulling fields, this destroys any twinkle particle objects attached to the stars and
    /// any per-flower counters, and nulls their slots.
    /// </summary>
    private void FreePopUpLevelComplete() {
        FreePopUpBG();

        dspPopUpLevelBar = null;
        nPopUpLevel = null;
        for (int a = 0; a < 3; a++) {
            dspPopUpStarEmpty[a] = null;
            dspPopUpStar[a] = null;
            if (psPopUpTwinkleStar[a] != null) {
                GameObject.Destroy(psPopUpTwinkleStar[a].gameObject);
                psPopUpTwinkleStar[a] = null;
            }
        }
        // Loops over every regular flower; the null check skips flowers the level did not include,
        // whose counters were never created.
        for (int a = 0; a < REGULARFLOWERS; a++) {
            dspPopUpCollected[a] = null;
            if (nPopUpCollected[a] != null) {
                nPopUpCollected[a].Destroy(false);
                nPopUpCollected[a] = null;
            }
        }
        dspPopUpTextScore = null;
        nPopUpScore = null;
        dspPopUpBtnArrowRetry = null;

        dgbPopUpBtnNext.Free();
        dgbPopUpBtnNext = null;
    }

    /// <summary>
    /// Shows each goal with either the remaining amount in red or a check mark, plus a retry
    /// button.
    /// </summary>
    private void InitPopUpNoMoreMoves() {
        InitPopUpBG();

        dspPopUpTextNoMoreMoves = SM.CreateSpriteFromAtlas("PopUpTextNoMoreMoves", alPopUp, dspPopUpBG.transform);
        dspPopUpTextNoMoreMoves.SetMasterScale(SCALEONE*1.33f);
        dspPopUpTextNoMoreMoves.SetPosVec(new Vector3(0f, 274f) * HILOMULT);

        dspPopUpGoals = SM.CreateSpriteFromAtlas("PopUpStand", alPopUp, dspPopUpBG.transform);
        dspPopUpGoals.name = "spPopUpGoals";
        dspPopUpGoals.SetPosVec(new Vector3(0f, 54f) * HILOMULT);
        dspPopUpGoals.SetMasterScale(new Vector3(1f, 1f));

        int step = 0;
        // Here every key counts as one icon; regular flowers are not grouped into a single icon as
        // they are in the pre-level popup.
        numreqres = Levels[curlevel].GoalRequireResource.Count;

        int totalpages = numreqres;
        totalpages += (Levels[curlevel].GoalClearJelly) ? 1 : 0;
        totalpages += (Levels[curlevel].GoalRemoveBugs) ? 1 : 0;

        // With six icons the spacing shrinks to 75 percent; the first icon then starts 2.5 × 0.75
        // = 1.875 full spacings left of (0, 83).
        Vector3 reqresspacing = POPUPREQRESSPACING;
        if (totalpages == 6) {
            reqresspacing *= 0.75f;
        }

        Vector3 sppospopupreqres = (new Vector3(0f, 83f) - (totalpages - 1) / 2f*reqresspacing)*HILOMULT;
        if (numreqres > 0) {
            foreach (KeyValuePair<int, int> element in Levels[curlevel].GoalRequireResource) {
                int index = element.Key;
                // Only the sprite name uses the remapped index: 6 becomes 7, 8 becomes 11 and 12
                // becomes 14, so key 8 shows "Flower11". The lookup into GoalRequiredResources
                // below still uses the original key.
                if (index == 6) {
                    index = 7;
                } else if (index == 8) {
                    index = 11;
                } else if (index == 12) {
                    index = 14;
                }
                dspPopUpReqRes[step] = SM.CreateSpriteFromAtlas(string.Format("Flower{0:d2}", index), alPopUp, dspPopUpBG.transform);
                dspPopUpReqRes[step].SetMasterScale(POPUPREQRESSCALE);
                dspPopUpReqRes[step].name = "spPopUpReqRes" + step;
                dspPopUpReqRes[step].SetPosVec(sppospopupreqres);
                sppospopupreqres += reqresspacing * HILOMULT;
                // A key found in GoalRequiredResources shows its remaining count in red, in two
                // digits; a key missing from it is treated as done and gets a check mark instead.
                if (GoalRequiredResources.ContainsKey(element.Key)) {
                    nPopUpReqRes[step] = CreateNumber(2, "Digit_Needed_", alPopUp, new Vector3(0f, -69) * HILOMULT, GoalRequiredResources[element.Key], dspPopUpReqRes[step].transform, -0.5f);
                    nPopUpReqRes[step].name = "nPopUpReqRes[" + step + "]";
                    nPopUpReqRes[step].SetColor(new Color(1f, 0f, 0f));
                } else {
                    dspPopUpCheckMark[step] = SM.CreateSpriteFromAtlas("CheckMark", alPopUp, dspPopUpReqRes[step].transform);
                    dspPopUpCheckMark[step].SetMasterScale(SCALEONE * 0.7f);
                    dspPopUpCheckMark[step].SetPosVec(new Vector3(0f, - 69)*HILOMULT);
                }
                step++;
            }
        }

        if (Levels[curlevel].GoalClearJelly) {
            dspPopUpReqRes[step] = SM.CreateSpriteFromAtlas("Jelly1", alPopUp, dspPopUpBG.transform);
            dspPopUpReqRes[step].SetMasterScale(POPUPREQRESSCALE);
            dspPopUpReqRes[step].name = "spPopUpReqRes" + step;
            dspPopUpReqRes[step].SetPosVec(sppospopupreqres);
            sppospopupreqres += reqresspacing * HILOMULT;

            // Counts board cells whose Jelly is above zero, not jelly layers; FieldExists filters
            // out cells that are not part of the board.
            int total = 0;
            for (int a = 0; a < BOARDHF; a++) {
                for (int b = 0; b < BOARDWF; b++) {
                    if (FieldExists(a, b) && BoardFields[a, b].Jelly > 0) {
                        total++;
                    }
                }
            }
            // When no jelly cell is left, a check mark replaces the counter, using the same layout
            // as the resource goals.
            if (total > 0) {
                nPopUpReqRes[step] = CreateNumber(2, "Digit_Needed_", alPopUp, new Vector3(0f, -69) * HILOMULT, total, dspPopUpReqRes[step].transform, -0.5f);
                nPopUpReqRes[step].name = "nPopUpReqRes[" + step + "]";
                nPopUpReqRes[step].SetColor(new Color(1f, 0f, 0f));
            } else {
                dspPopUpCheckMark[step] = SM.CreateSpriteFromAtlas("CheckMark", alPopUp, dspPopUpReqRes[step].transform);
                dspPopUpCheckMark[step].SetMasterScale(SCALEONE * 0.7f);
                dspPopUpCheckMark[step].SetPosVec(new Vector3(0f, -69) * HILOMULT);
            }
            step++;
        }

        if (Levels[curlevel].GoalRemoveBugs) {
            dspPopUpReqRes[step] = SM.CreateSpriteFromAtlas("Bug1", alPopUp, dspPopUpBG.transform);
            dspPopUpReqRes[step].SetMasterScale(POPUPREQRESSCALE);
            dspPopUpReqRes[step].name = "spPopUpReqRes" + step;
            dspPopUpReqRes[step].SetPosVec(sppospopupreqres);
            sppospopupreqres += reqresspacing * HILOMULT;

            // Counts board cells that still hold a bug, in the same way as the jelly count.
            int total = 0;
            for (int a = 0; a < BOARDHF; a++) {
                for (int b = 0; b < BOARDWF; b++) {
                    if (FieldExists(a, b) && BoardFields[a, b].Bug > 0) {
                        total++;
                    }
                }
            }
            if (total > 0) {
                nPopUpReqRes[step] = CreateNumber(2, "Digit_Needed_", alPopUp, new Vector3(0f, -69) * HILOMULT, total, dspPopUpReqRes[step].transform, -0.5f);
                nPopUpReqRes[step].name = "nPopUpReqRes[" + step + "]";
                nPopUpReqRes[step].SetColor(new Color(1f, 0f, 0f));
            } else {
                dspPopUpCheckMark[step] = SM.CreateSpriteFromAtlas("CheckMark", alPopUp, dspPopUpReqRes[step].transform);
                dspPopUpCheckMark[step].SetMasterScale(SCALEONE * 0.7f);
                dspPopUpCheckMark[step].SetPosVec(new Vector3(0f, -69) * HILOMULT);
            }
            step++;
        }

        // The retry button is the only button this popup creates, so it is the only one
        // FreePopUpNoMoreMoves frees.
        dgbPopUpBtnRetry = CreateGameButton("PopUpBtnRetry", "ButtonGreen", alPopUp, dspPopUpBG.transform, new Vector3(0f, -170f) * HILOMULT);
        dgbPopUpBtnRetry.Breathe();
    }

    /// <summary>
    /// Clears six slots in each of the icon, check-mark and counter arrays; the counters are only
    /// nulled here, not destroyed one by one.
    /// </summary>
    private void FreePopUpNoMoreMoves() {
        FreePopUpBG();

        dspPopUpTextNoMoreMoves = null;
        dspPopUpGoals = null;
        for (int a = 0; a < 6; a++) {
            dspPopUpReqRes[a] = null;
            dspPopUpCheckMark[a] = null;
            nPopUpReqRes[a] = null;
        }

        dgbPopUpBtnRetry.Free();
        dgbPopUpBtnRetry = null;
    }
}
