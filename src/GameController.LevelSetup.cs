/*
 * Runs several screens of the game through shared fields such as phase, gptimer, dt and the sprite
 * layers. Garden clouds spawn on a random timer and can be dragged sideways and flung off the
 * board. A phased end-of-game sequence saves, shows a congratulations screen and returns to the
 * main menu. Board setup computes, for each movable flower field, which neighbour feeds it and how
 * far it is from a spawner, and marks fields that no spawner reaches. The map screen is built and
 * torn down here, and a level's interface, goals, move count and board are set up before play.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameController : MonoBehaviour {
    /// <summary>
    /// Returns true only while a cloud is held and has been dragged less than half a field width;
    /// every other path returns false. swipingcloud is an index into gardenclouds, -1 when no cloud
    /// is held, and cloudswipestartpos is the pointer position that goes with it.
    /// </summary>
    private bool GardenHandleClouds() {
        if (cloudson) {
            // Counts down by frame time; when it expires a new delay is drawn between
            // cloudsintervalmin and cloudsintervalmax and one cloud is spawned.
            cloudstimer -= dt;
            if (cloudstimer <= 0f) {
                cloudstimer = Random.Range(cloudsintervalmin, cloudsintervalmax);
                // Integer Random.Range excludes its upper bound, so the +1 keeps the last origin
                // at which the cloud still fits. For example, GARDENHF 8 and GARDENCLOUDH 3 give
                // rows 0 to 5.
                int cloudI = Random.Range(0, GARDENHF - GARDENCLOUDH + 1);
                int cloudJ = Random.Range(0, GARDENWF - GARDENCLOUDW + 1);
                GardenCreateCloud(cloudI, cloudJ);
            }
            if (swipingcloud >= 0) {
                // When the pointer is released short of the threshold, the cloud animates from
                // where it was dragged back to its resting position m_pos.
                if (!lmbisdown) {
                    gardenclouds[swipingcloud].m_sprite.Move(gardenclouds[swipingcloud].m_sprite.transform.localPosition, gardenclouds[swipingcloud].m_pos, BTNJUMPPARTDUR, ENUM.SAEB.SAEB_STOP);
                    swipingcloud = -1;
                } else {
                    float swipeDx = mposw.x - cloudswipestartpos.x;
                    // The horizontal drag must reach half of GARDENFIELDW in either direction to
                    // count as a fling.
                    if (Mathf.Abs(swipeDx) >= GARDENFIELDW * 0.5f) {
                        // A flung cloud slides one full screen width in the drag direction and
                        // fades out in parallel. It is then taken out of gardenclouds, so
                        // GardenCloudOverField no longer finds it.
                        gardenclouds[swipingcloud].m_sprite.Move(gardenclouds[swipingcloud].m_sprite.transform.localPosition, gardenclouds[swipingcloud].m_pos + new Vector3(Mathf.Sign(swipeDx) * SCRW, 0f), 0.2f, ENUM.SAEB.SAEB_STOP);
                        gardenclouds[swipingcloud].m_sprite.Fade(1f, 0f, 0.21f, ENUM.SAEB.SAEB_STOP);
                        gardenclouds[swipingcloud].m_phase = 0;
                        gardenclouds.RemoveAt(swipingcloud);
                        swipingcloud = -1;
                    } else {
                        // Below the threshold the cloud follows the pointer horizontally only,
                        // offset from its resting position by the drag distance.
                        gardenclouds[swipingcloud].m_sprite.SetPosVec(gardenclouds[swipingcloud].m_pos + new Vector3(swipeDx, 0f));
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The name suffix is the list count before the add. After clouds are removed, a new cloud can
    /// repeat an earlier name.
    /// </summary>
    private void GardenCreateCloud(int i, int j) {
        DKSprite sprite = SM.CreateSpriteFromAtlas("GardenCloud", alGardenClouds, AnchorGardenBoard.transform, 0, 0f, 0f);
        GardenCloud cloud = sprite.gameObject.AddComponent<GardenCloud>();
        cloud.gameObject.name = "GardenCloud " + gardenclouds.Count;
        cloud.Init(i, j, sprite);
        gardenclouds.Add(cloud);
    }

    /// <summary>
    /// Returns the index of a cloud whose block covers cell (i, j), or -1. A cloud at (m_i, m_j)
    /// covers rows m_i to m_i+GARDENCLOUDH-1 and columns m_j to m_j+GARDENCLOUDW-1. For example,
    /// with a 2x3 cloud at (2,3), cell (3,5) is covered and (4,5) is not. The loop does not stop
    /// early, so when clouds overlap the one latest in the list wins.
    /// </summary>
    private int GardenCloudOverField(int i, int j) {
        int result = -1;
        if (gardenclouds.Count > 0) {
            for (int index = 0; index < gardenclouds.Count; index++) {
                GardenCloud cloud = gardenclouds[index];
                if (i >= cloud.m_i && i < cloud.m_i + GARDENCLOUDH && j >= cloud.m_j && j < cloud.m_j + GARDENCLOUDW) {
                    result = index;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Advances one phase per call. Phase 0 saves and waits 1.5 s. Phase 1 fades in the
    /// congratulations background and plays its sound. Phase 2 waits for that fade, then starts the
    /// twinkle particles and waits 2 s. Phase 3 counts that wait down. Phase 4 waits for a press
    /// and then tears everything down. Presses before phase 4 are ignored.
    /// </summary>
    private void FrameMove_GameCompleted() {
        if (phase == 0) {
            // Set before SaveGame so the saved state already includes it.
            gamecompletedshown = true;
            SaveGame();
            gptimer = 1.5f;
            phase++;
        } else if (phase == 1) {
            gptimer -= dt;
            if (gptimer <= 0f) {
                dspMMBG = SM.CreateSprite("bg/Congratulations", alBG, null, 1024f, 1024f, 1, 0f, 0f);
                dspMMBG.gameObject.name = "spCongratulations";
                dspMMBG.SetMasterScale(SCALEONE * HILOMULT);
                dspMMBG.Fade(0f, 1f, THEFADEDUR, ENUM.SAEB.SAEB_STOP);
                sfx.Play((int)ENUM.SFX.SFX_CONGRATULATIONS, false, sfxvol, true);
                phase++;
            }
        } else if (phase == 2) {
            // Particles start only once the background fade has finished.
            if (!dspMMBG.m_Fading) {
                psPopUpTwinkleBooster = (ParticleSystem)Object.Instantiate(refParticles_TwinkleStar, new Vector3(0f, 0f), Quaternion.identity);
                psPopUpTwinkleBooster.renderer.sortingLayerID = 8;
                psPopUpTwinkleBooster.transform.localScale = SCALEONE * 3f;
                psPopUpTwinkleBooster.startSpeed *= HILOMULT;
                psPopUpTwinkleBooster.startSize *= HILOMULT;
                psPopUpTwinkleBooster.Play();
                gptimer = 2f;
                phase++;
            }
        } else if (phase == 3) {
            gptimer -= dt;
            if (gptimer <= 0f) {
                phase++;
            }
        } else if (phase == 4 && lmbpressed) {
            // Both the particle object and the background sprite are released, and their fields
            // are nulled before purging and switching to the main menu.
            Object.Destroy(psPopUpTwinkleBooster.gameObject);
            psPopUpTwinkleBooster = null;
            SM.DestroySprite(dspMMBG);
            dspMMBG = null;
            SM.Purge();
            InitMainMenu();
        }
    }

    /// <summary>
    /// Works in two passes. The first repeatedly sets FeederDir for each unfed movable field to the
    /// first direction in DIRCORDELTA order whose neighbour is a spawner or already fed and is not
    /// a greenhouse. The second walks those directions to compute SpawnerDist. Fields that are
    /// greenhouses, cobwebs or hold immobile flowers take part in neither pass.
    /// </summary>
    private void SetFeeders() {
        int ni, nj, dist, nextI;
        for (int row = 0; row < BOARDHF; row++) {
            for (int col = 0; col < BOARDWF; col++) {
                if (BoardFieldExists[row, col]) {
                    // Only existing fields are reset. Values from any earlier run are cleared so
                    // stale feeds cannot survive a board change.
                    BoardFields[row, col].FeederDir = -1;
                    BoardFields[row, col].SpawnerDist = -1;
                }
            }
        }
        List<PosValue> pending = new List<PosValue>();
        bool anyUnfed = true;
        bool changed = true;
        // Each round extends the fed region by one step. The loop ends when no unfed candidate
        // remains or a round assigns nothing, and unreachable fields keep FeederDir -1.
        while (anyUnfed && changed) {
            anyUnfed = false;
            changed = false;
            pending.Clear();
            for (int row = 0; row < BOARDHF; row++) {
                for (int col = 0; col < BOARDWF; col++) {
                    if (BoardFieldExists[row, col] && BoardFields[row, col].FeederDir < 0 && !BoardFields[row, col].Spawner && FlowerIsMobile(BoardFields[row, col].Flower) && !BoardFields[row, col].Greenhouse && !BoardFields[row, col].Cobweb) {
                        anyUnfed = true;
                        for (int dir = 0; dir < 4; dir++) {
                            ni = row + DIRCORDELTA[dir, 0];
                            nj = col + DIRCORDELTA[dir, 1];
                            if (FieldExists(ni, nj) && (BoardFields[ni, nj].Spawner || BoardFields[ni, nj].FeederDir >= 0) && !BoardFields[ni, nj].Greenhouse) {
                                // Assignments are collected and applied only after the full scan.
                                // A field fed in this round therefore cannot feed another in the
                                // same round, which keeps the rounds as distance layers.
                                pending.Add(new PosValue(row, col, dir));
                                changed = true;
                                break;
                            }
                        }
                    }
                }
            }
            if (pending.Count > 0) {
                for (int index = 0; index < pending.Count; index++) {
                    BoardFields[pending[index].i, pending[index].j].FeederDir = pending[index].m_value;
                }
            }
        }
        for (int row = 0; row < BOARDHF; row++) {
            for (int col = 0; col < BOARDWF; col++) {
                // For every movable field, follows the FeederDir chain counting steps until it
                // reaches a spawner or a field whose SpawnerDist is already known. Feeds always
                // point to fields fed in an earlier round or to spawners, so the walk ends.
                if (BoardFieldExists[row, col] && FlowerIsMobile(BoardFields[row, col].Flower) && !BoardFields[row, col].Greenhouse && !BoardFields[row, col].Cobweb) {
                    dist = 0;
                    ni = row;
                    nj = col;
                    changed = true;
                    while (changed) {
                        changed = false;
                        // A field that is itself a non-greenhouse spawner gets distance 0.
                        if (BoardFields[ni, nj].Spawner && !BoardFields[ni, nj].Greenhouse) {
                            BoardFields[row, col].SpawnerDist = dist;
                            break;
                        }
                        // Reuses a distance found earlier in the scan. For example, one step to a
                        // neighbour whose SpawnerDist is 2 gives 1 + 2 = 3.
                        if (BoardFields[ni, nj].SpawnerDist >= 0) {
                            BoardFields[row, col].SpawnerDist = dist + BoardFields[ni, nj].SpawnerDist;
                            break;
                        }
                        // If the current field has no feed and is not a spawner, changed stays
                        // false and the walk stops, leaving SpawnerDist at -1.
                        if (BoardFields[ni, nj].FeederDir >= 0) {
                            nextI = ni + DIRCORDELTA[BoardFields[ni, nj].FeederDir, 0];
                            nj += DIRCORDELTA[BoardFields[ni, nj].FeederDir, 1];
                            ni = nextI;
                            dist++;
                            changed = true;
                        }
                    }
                }
            }
        }
        // Clears the request flag and refreshes the cut-off marks, so both stay in step with the
        // new feeds.
        shouldsetfeeders = false;
        SetUpCutOff();
    }

    /// <summary>
    /// Marks a field as cut off when it uses the same candidate test as the first SetFeeders pass
    /// but still has no FeederDir, meaning no spawner chain reaches it. Every cell is reset,
    /// including cells where no field exists, so the result rests only on the FeederDir values
    /// currently stored.
    /// </summary>
    private void SetUpCutOff() {
        for (int row = 0; row < BOARDHF; row++) {
            for (int col = 0; col < BOARDWF; col++) {
                BoardCutOffFieldExists[row, col] = false;
                if (BoardFieldExists[row, col] && BoardFields[row, col].FeederDir < 0 && !BoardFields[row, col].Spawner && FlowerIsMobile(BoardFields[row, col].Flower) && !BoardFields[row, col].Greenhouse && !BoardFields[row, col].Cobweb) {
                    BoardCutOffFieldExists[row, col] = true;
                }
            }
        }
    }

    /// <summary>
    /// Linear search returning the first entry at (i, j), or -1 if none matches.
    /// </summary>
    private int FindFieldIndInLevel(Level level, int i, int j) {
        if (level.Fields.Count > 0) {
            for (int index = 0; index < level.Fields.Count; index++) {
                if (level.Fields[index].I == i && level.Fields[index].J == j) {
                    return index;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Maps 1-based levels to 1-based stages. For example, with LEVELSPERSTAGE 12, level 12 gives
    /// 11/12+1 = 1 and level 13 gives 2.
    /// </summary>
    private int Level2Stage(int level) {
        return (level - 1) / LEVELSPERSTAGE + 1;
    }

    /// <summary>
    /// Builds the whole map under AnchorMap. The level, stage and star arrays are indexed from 1.
    /// The method ends by switching to the map state with phase 0.
    /// </summary>
    private void InitMap() {
        DefaultMaterial = matSprite;
        AnchorMap.transform.localPosition = new Vector3(0f, MapY);
        float bgWidth = 1024f;
        float bgHeight = 1024f;
        for (int index = 0; index < NUMMAPBGS; index++) {
            dspMapBG[index] = SM.CreateSprite(string.Format("BG/MapBG{0:d2}", index), alBG, AnchorMap.transform, bgWidth, bgHeight, 1, 0f, 0f);
            dspMapBG[index].SetMasterScale(SCALEONE * HILOMULT);
            // Backgrounds are stacked vertically, each one screen height above the previous one.
            dspMapBG[index].SetPos(0f, index * SCRH, 0f);
        }
        dspMapPointer = SM.CreateSpriteFromAtlas("MapPointer", alMap, AnchorMap.transform, 1, 0f, 0f);
        dspMapPointer.SetMasterScale(new Vector3(1.8f, 1.1f));
        dspMapPointer.SetAlpha(0.7f);
        dspMapPointer.Scale(new Vector3(1.2f, 1.2f), new Vector3(1.4f, 1.4f), 0.4f, ENUM.SAEB.SAEB_PINGPONG);
        string badge;
        for (int level = 1; level <= NUMLEVELS; level++) {
            if (level <= nextlevel) {
                badge = "MapBadgeOn";
            } else {
                badge = "MapBadgeOff";
            }
            // The lock badge overrides on and off for every level past lastfreelevel while the
            // game is not unlocked.
            if (!unlocked && level > lastfreelevel) {
                badge = "MapBadgeLock";
            }
            dspMapLevels[level] = SM.CreateSpriteFromAtlas(badge, alMap, AnchorMap.transform, 1, 0f, 0f);
            dspMapLevels[level].name = string.Format("spMapBadge{0:d3}", level);
            dspMapLevels[level].SetPos(Levels[level].MapX * HILOMULT, Levels[level].MapY * HILOMULT, 0f);
        }
        for (int stage = 1; stage <= NUMSTAGES; stage++) {
            if (stage <= nextgarden) {
                badge = "MapBadgeGardenOn";
            } else {
                badge = "MapBadgeGardenOff";
            }
            dspMapGardens[stage] = SM.CreateSpriteFromAtlas(badge, alMap, AnchorMap.transform, 1, 0f, 0f);
            dspMapGardens[stage].name = string.Format("spMapGardenBadge{0:d2}", stage);
            dspMapGardens[stage].SetPos(Gardens[stage].MapX * HILOMULT, Gardens[stage].MapY * HILOMULT, 0f);
            nMapGardens[stage] = CreateNumber(2, "Digit_Map_", alMap, MAPNUMCOR * HILOMULT, stage, dspMapGardens[stage].transform, -0.5f);
            nMapGardens[stage].name = "nMapGardens[" + stage + "]";
            nMapGardens[stage].Disable();
        }
        for (int level = 1; level <= NUMLEVELS; level++) {
            // Levels without stars still get a star sprite, using MapStars1 disabled as a
            // placeholder, so every level has one to position and name.
            if (levelstars[level] == 0) {
                dspMapStars[level] = SM.CreateSpriteFromAtlas("MapStars1", alMap, dspMapLevels[level].transform, 1, 0f, 0f);
                dspMapStars[level].Disable();
            } else {
                dspMapStars[level] = SM.CreateSpriteFromAtlas(string.Format("MapStars{0}", levelstars[level]), alMap, dspMapLevels[level].transform, 1, 0f, 0f);
            }
            dspMapStars[level].name = string.Format("spMapStars{0:d3}", level);
            dspMapStars[level].SetPosVec(MAPSTARSCOR * HILOMULT);
            nMapLevels[level] = CreateNumber(3, "Digit_Map_", alMap, MAPNUMCOR * HILOMULT, level, dspMapLevels[level].transform, -0.5f);
            nMapLevels[level].name = "nMapLevels[" + level + "]";
            if (level > nextlevel) {
                nMapLevels[level].Disable();
            }
        }
        dspMapAvatar = SM.CreateSpriteFromAtlas("MapAvatarFrame", alMap, AnchorMap.transform, 2, 0.5f, 0f);
        // When nextlevel is the last level of stage nextgarden, the pointer and avatar sit on that
        // garden's badge instead of the level's. For example, with LEVELSPERSTAGE 12 this happens
        // for nextgarden 2 and nextlevel 24.
        if (nextlevel == nextgarden * LEVELSPERSTAGE) {
            dspMapPointer.SetPos(Gardens[nextgarden].MapX * HILOMULT, Gardens[nextgarden].MapY * HILOMULT, 0f);
            dspMapAvatar.SetPosVec(new Vector3(Gardens[nextgarden].MapX, Gardens[nextgarden].MapY) * HILOMULT + MAPAVATAROFFSET);
        } else {
            dspMapPointer.SetPos(Levels[nextlevel].MapX * HILOMULT, Levels[nextlevel].MapY * HILOMULT, 0f);
            dspMapAvatar.SetPosVec(new Vector3(Levels[nextlevel].MapX, Levels[nextlevel].MapY) * HILOMULT + MAPAVATAROFFSET);
        }
        dspMMBtnSettings = SM.CreateSpriteFromAtlas("MMBtnSettings", alMap, AnchorBL.transform, 1, 0f, 0f);
        dspMMBtnSettings.SetMasterScale(new Vector3(1f / SCALE, 1f / SCALE));
        dspMMBtnSettings.SetPosVec(new Vector3(70f, 65f) * HILOMULT);
        // Main-menu music is restarted only if something else is playing. It starts at volume 0
        // and fades in only when its volume differs from musvol.
        if (curmusic != (int)ENUM.MUS.MUS_MAINMENU) {
            mus.Play((int)ENUM.MUS.MUS_MAINMENU, true, 0f, true);
            curmusic = (int)ENUM.MUS.MUS_MAINMENU;
            if (mus.GetVolume(curmusic) != musvol) {
                mus.FadeIn(curmusic, MUSFADEDUR);
            }
        }
        gs = GS.GS_MAP;
        ss = SS.SS_MAP_NORMAL;
        phase = 0;
    }

    /// <summary>
    /// The map sprites other than the backgrounds were created in alMap, which is cleared here, so
    /// only their references are dropped. The backgrounds live in alBG and are destroyed one by
    /// one.
    /// </summary>
    private void FreeMap() {
        mus.FadeOut(curmusic, MUSFADEDUR, true);
        curmusic = -1;
        alMap.Clear();
        for (int index = 0; index < NUMMAPBGS; index++) {
            if (dspMapBG[index] != null) {
                SM.DestroySprite(dspMapBG[index]);
                dspMapBG[index] = null;
            }
        }
        dspMapPointer = null;
        dspMapAvatar = null;
        for (int level = 1; level <= NUMLEVELS; level++) {
            dspMapLevels[level] = null;
            dspMapStars[level] = null;
            if (nMapLevels[level] != null) {
                nMapLevels[level] = null;
            }
        }
        for (int stage = 1; stage <= NUMSTAGES; stage++) {
            dspMapGardens[stage] = null;
            if (nMapGardens[stage] != null) {
                nMapGardens[stage] = null;
            }
        }
        dspMMBtnSettings = null;
        SM.Purge();
    }

    /// <summary>
    /// Places the map anchor so the level's scaled map y comes to the origin, clamped to MAPBORDER
    /// inside MapMinY and MapMaxY. For example, a scaled MapY of 500 gives y = -500, and with
    /// MapMinY + MAPBORDER = -400 it becomes -400.
    /// </summary>
    private void AdjustMapPosToLevel(int level) {
        float y = -Levels[level].MapY * HILOMULT;
        if (y < MapMinY + MAPBORDER) {
            y = MapMinY + MAPBORDER;
        } else if (y > MapMaxY - MAPBORDER) {
            y = MapMaxY - MAPBORDER;
        }
        MapY = y;
        AnchorMap.transform.localPosition = new Vector3(0f, MapY);
    }

    /// <summary>
    /// Builds the level, then calls TempDisable on the board, flower, greenhouse, plus and bug
    /// layers, and enters play at phase 10.
    /// </summary>
    private void PlayCurrentLevel() {
        InitCurrentLevel();
        alBoard.TempDisable();
        alFlowers.TempDisable();
        alGreenhouses.TempDisable();
        alPluses.TempDisable();
        alBugs.TempDisable();
        gs = GS.GS_PLAYING;
        ss = SS.SS_PLAYING_NORMAL;
        phase = 10;
    }

    /// <summary>
    /// Sets up everything for curlevel: ambience, background, top and bottom interface, goals,
    /// moves, score, power-ups and a board with a valid hand. DefaultMaterial is switched before
    /// groups of sprite creation, so each group is created with the material set just before it.
    /// </summary>
    private void InitCurrentLevel() {
        curstage = Level2Stage(curlevel);
        sbgind = 1;
        int sbgLevelIndex = 0;
        // sbgind becomes 1 plus the number of SBGLEVELS thresholds that curlevel reaches. For
        // example, with {10, 20}, level 5 gives 1, level 15 gives 2, and level 25 runs off the
        // array end and gives 3.
        while (true) {
            if (curlevel < SBGLEVELS[sbgLevelIndex]) {
                break;
            }
            sbgLevelIndex++;
            sbgind++;
            if (sbgLevelIndex == SBGLEVELS.Length) {
                break;
            }
        }
        // Ambience restarts only when the background index changes, but the fade-in check runs on
        // every call.
        if (curamb != sbgind) {
            curamb = sbgind;
            amb.Play(curamb, true, 0f, true);
        }
        if (amb.GetVolume(curamb) != musvol) {
            amb.FadeIn(curamb, MUSFADEDUR);
        }
        DefaultMaterial = matSpriteBG;
        float bgWidth = 1024f;
        float bgHeight = 1024f;
        dspSBG = SM.CreateSprite(string.Format("bg/SBG{0:d3}", sbgind), alBG, null, bgWidth, bgHeight, 1, 0f, 0f);
        dspSBG.SetMasterScale(SCALEONE * HILOMULT);
        DefaultMaterial = matSpriteAction;
        dspInterfaceUp = SM.CreateSpriteFromAtlas("InterfaceUpBGLeft", alInterface, AnchorTL.transform, 0, 0f, 0f);
        dspInterfaceUp.SetPosVec(new Vector3(0f, 202f) * HILOMULT);
        dspInterfaceUpSky = SM.CreateSpriteFromAtlas("InterfaceUpBGSky", alInterface, dspInterfaceUp.transform, 0, 0f, 0f);
        dspInterfaceUpSky.SetMasterScale(new Vector3(96f, 23f));
        alInterface.SendToBack(dspInterfaceUpSky);
        dspInterfaceUpRight = SM.CreateSpriteFromAtlas("InterfaceUpBGRight", alInterface, dspInterfaceUp.transform, 0, 0f, 0f);
        dspInterfaceUpRight.SetPosVec(new Vector3(560f, 0f) * HILOMULT);
        dspInterfaceUpBoard = SM.CreateSpriteFromAtlas("InterfaceUpBoard", alInterface, dspInterfaceUp.transform, 1, 0f, 0f);
        dspInterfaceUpBoard.SetPosVec(new Vector3(418f, -97f) * HILOMULT);
        List<int> flowers = new List<int>();
        // SpawningFlowers holds the indices of the flowers this level includes. Every weight is
        // 100, so ldNextFlower draws among them with equal odds.
        for (int flower = 0; flower < MAXFLOWERS; flower++) {
            if (Levels[curlevel].IncludeFlowers[flower]) {
                flowers.Add(flower);
            }
        }
        SpawningFlowers = flowers.ToArray();
        int[] weights = new int[SpawningFlowers.Length];
        for (int weightIndex = 0; weightIndex < weights.Length; weightIndex++) {
            weights[weightIndex] = 100;
        }
        UpdateInterfaceUpResources();
        for (int order = 0; order < FLOWERBOXORDER.Length; order++) {
            int box = FLOWERBOXORDER[order];
            dspFlowerBox[box] = SM.CreateSpriteFromAtlas(string.Format("FlowerBox{0}", box), alInterface, dspInterfaceUp.transform, 2, 0.5f, 0f);
            dspFlowerBox[box].name = "FlowerBox" + box;
            dspFlowerBox[box].SetPosVec(FLOWERBOXCOORDS[box] * HILOMULT);
            dspFlowerSticker[box] = SM.CreateSpriteFromAtlas("FlowerSticker0", alInterface, dspFlowerBox[box].transform, 1, 0f, 0f);
            dspFlowerSticker[box].name = "FlowerSticker " + box;
            dspFlowerSticker[box].SetPosVec(FLOWERSTICKERCOORDS[box] * HILOMULT);
            // A negative flowerbox entry hides both the box and its sticker. Otherwise the sticker
            // shows that box's flower.
            if (flowerbox[box] >= 0) {
                dspFlowerSticker[box].SetSprite("FlowerSticker" + flowerbox[box]);
            } else {
                dspFlowerBox[box].Disable();
                dspFlowerSticker[box].Disable();
            }
        }
        dspWateringCanCollected = SM.CreateSpriteFromAtlas("WateringCanCollected", alInterface, dspInterfaceUp.transform, 2, 0.5f, 0f);
        dspWateringCanCollected.SetPosVec(new Vector3(94f, -144f) * HILOMULT);
        if (!wateringcancollected) {
            dspWateringCanCollected.Disable();
        }
        dspSpadeCollected = SM.CreateSpriteFromAtlas("SpadeCollected", alInterface, dspInterfaceUp.transform, 2, 0.5f, 0f);
        dspSpadeCollected.SetPosVec(new Vector3(34f, -181f) * HILOMULT);
        if (!spadecollected) {
            dspSpadeCollected.Disable();
        }
        dspRocksCollected = SM.CreateSpriteFromAtlas("RocksCollected", alInterface, dspInterfaceUp.transform, 2, 0.5f, 0f);
        dspRocksCollected.SetPosVec(new Vector3(76f, -180f) * HILOMULT);
        if (!rockscollected) {
            dspRocksCollected.Disable();
        }
        GoalRequiredResources.Clear();
        numreqres = Levels[curlevel].GoalRequireResource.Count;
        if (numreqres > 0) {
            // Centres the row of required-resource icons. The first one starts (n-1)/2 spacings
            // left of the (0,9) point, so n = 3 starts one spacing left and steps right.
            Vector3 reqResPos = (new Vector3(0f, 9f) - (numreqres - 1) / 2f * REQRESSPACING) * HILOMULT;
            foreach (KeyValuePair<int, int> pair in Levels[curlevel].GoalRequireResource) {
                GoalRequiredResources[pair.Key] = pair.Value;
                DKSprite reqResSprite = SM.CreateSpriteFromAtlas(string.Format("FlowerNeeded{0:d2}", pair.Key), alInterface, dspInterfaceUpBoard.transform, 1, 0f, 0f);
                reqResSprite.name = string.Format("spReqRes{0}", pair.Key);
                reqResSprite.SetPosVec(reqResPos);
                dspReqRes[pair.Key] = reqResSprite;
                nReqRes[pair.Key] = CreateNumber(2, "Digit_Needed_", alInterface, new Vector3(0f, -60f) * HILOMULT, pair.Value, reqResSprite.transform, -0.5f);
                nReqRes[pair.Key].name = "nReqRes[" + pair.Key + "]";
                reqResPos += REQRESSPACING * HILOMULT;
            }
        }
        ldNextFlower = new LoadedDie(weights);
        dspMovesBlink = SM.CreateSpriteFromAtlas("MapPointer", alInterface, dspInterfaceUp.transform, 1, 0f, 0f);
        dspMovesBlink.SetPosVec(new Vector3(678f, -124f) * HILOMULT);
        dspMovesBlink.Disable();
        MovesLeft = Levels[curlevel].Moves;
        // The move counter shares its position with dspMovesBlink, which stays hidden at this
        // point.
        nMovesLeft = CreateNumber(2, "Digit_Needed_", alInterface, new Vector3(678f, -124f) * HILOMULT, MovesLeft, dspInterfaceUp.transform, -0.5f);
        nMovesLeft.name = "nMovesLeft";
        dspScoreBar = SM.CreateSpriteFromAtlas("StarFiller", alInterface, dspInterfaceUp.transform, 2, 0f, 0f);
        dspScoreBar.SetPosVec(new Vector3(603f, -57f) * HILOMULT);
        for (int star = 0; star < 3; star++) {
            dspInterfaceStars[star] = SM.CreateSpriteFromAtlas("InterfaceUpStar", alInterface, dspInterfaceUp.transform, 1, 0f, 0f);
            dspInterfaceStars[star].SetPosVec(INTERFACESTARCOORDS[star] * HILOMULT);
            dspInterfaceStars[star].Disable();
        }
        curlevelstars = 0;
        Score = 0;
        // Score starts at 0 and the score bar is refreshed from it.
        nScore = CreateNumber(MAXSCOREDIGITS, "Digit_Needed_", alInterface, new Vector3(114f, 64f) * HILOMULT, Score, dspInterfaceUpBoard.transform, -1f);
        nScore.name = "nScore";
        nScore.SetMasterScale(SCALEONE * 0.7f);
        UpdateScoreBar();
        for (int flower = 0; flower < REGULARFLOWERS; flower++) {
            CollectedFlowers[flower] = 0;
        }
        dspInterfaceUpGrass = SM.CreateSpriteFromAtlas("InterfaceUpBGGrass", alInterface, dspInterfaceUp.transform, 0, 0f, 0f);
        dspInterfaceUpGrass.SetPosVec(new Vector3(0f, -168f) * HILOMULT);
        // An invisible Dummy0 sprite serves as the parent for the whole bottom interface, placed
        // at y -1 under AnchorBL.
        dspInterfaceDownAnchor = SM.CreateSpriteFromAtlas("Dummy0", alInterface, AnchorBL.transform, 0, 0f, 0f);
        dspInterfaceDownAnchor.name = "spInterfaceDownAnchor";
        dspInterfaceDownAnchor.SetPos(0f, -1f, 0f);
        dspInterfaceDownAnchor.Disable();
        dspInterfaceDown = SM.CreateSpriteFromAtlas("MessageBoard", alInterface, dspInterfaceDownAnchor.transform, 1, 0f, 0f);
        dspInterfaceDown.name = "spInterfaceDown";
        dspInterfaceDown.SetMasterScale(new Vector3(1f, 0.8f));
        dspInterfaceDown.SetPosVec(new Vector3(SCRW / 2f, -73f * HILOMULT));
        dspInGameSettings = SM.CreateSpriteFromAtlas("MMBtnSettings", alInterface, dspInterfaceDownAnchor.transform, 1, 0f, 0f);
        dspInGameSettings.SetPosVec(new Vector3(59f, -51f) * HILOMULT);
        dspInterfaceDownHand = SM.CreateSpriteFromAtlas("InterfaceDownHand", alInterface, dspInterfaceDownAnchor.transform, 0, 0f, 0f);
        dspInterfaceDownHand.SetPosVec(new Vector3(115f, 0f) * HILOMULT);
        for (int powerUp = 0; powerUp < NUMPOWERUPS; powerUp++) {
            dspInterfaceDownPowerUpBG[powerUp] = SM.CreateSpriteFromAtlas("PowerUpBG", alInterface, dspInterfaceDownAnchor.transform, 1, 0f, 0f);
            dspInterfaceDownPowerUpBG[powerUp].SetPosVec(new Vector3(305f + powerUp * 103f, -48f) * HILOMULT);
            dspInterfaceDownPowerUp[powerUp] = SM.CreateSpriteFromAtlas("PowerUp" + powerUp, alInterface, dspInterfaceDownPowerUpBG[powerUp].transform, 1, 0f, 0f);
            dspInterfaceDownPowerUpLock[powerUp] = SM.CreateSpriteFromAtlas("PowerUpPadlock", alInterface, dspInterfaceDownPowerUpBG[powerUp].transform, 1, 0f, 0f);
            // Power-ups enabled only from a later level show the padlock. Otherwise the padlock is
            // hidden and the icon is shown.
            if (POWERUPENABLEDFROMLEVEL[powerUp] > curlevel) {
                dspInterfaceDownPowerUp[powerUp].Disable();
            } else {
                dspInterfaceDownPowerUpLock[powerUp].Disable();
            }
        }
        dgbInterfaceDownPowerUpBtnDont = CreateGameButton("PowerUpBtnDont", "ButtonRed", alInterface, dspInterfaceDownAnchor.transform, new Vector3(152f, -56f) * HILOMULT);
        dgbInterfaceDownPowerUpBtnDont.Disable();
        dgbInterfaceDownPowerUpBtnDoIt = CreateGameButton("PowerUpBtnDoIt", "ButtonGreen", alInterface, dspInterfaceDownAnchor.transform, new Vector3(615f, -56f) * HILOMULT);
        dgbInterfaceDownPowerUpBtnDoIt.Disable();
        // InitBoard runs at least once and then again for as long as InitHand returns false.
        for (bool handReady = false; !handReady; handReady = InitHand()) {
            InitBoard();
        }
        DefaultMaterial = matPixelSnapAction;
        RebuildBoardBG();
        DefaultMaterial = matSpriteAction;
        RebuildFlowers();
        // Plus counters exist only on levels with required resources. Each existing field gets a
        // hidden plus sprite parented to its flower sprite, and every cell's plus value and
        // affected flag are reset. Other levels hide the plus-one power-up.
        if (GoalRequiredResources.Count > 0) {
            for (int row = 0; row < BOARDHF; row++) {
                for (int col = 0; col < BOARDWF; col++) {
                    if (FieldExists(row, col)) {
                        dspPluses[row, col] = SM.CreateSpriteFromAtlas("Digit_Plus_0", alPluses, dspFlowers[row, col].transform, 1, 0f, 0f);
                        dspPluses[row, col].name = "spPlus[" + row + "," + col + "]";
                        dspPluses[row, col].SetPosVec(PLUSCOORDS);
                        dspPluses[row, col].Disable();
                    }
                    BoardPlusValues[row, col] = 0;
                    BoardPlusAffected[row, col] = false;
                }
            }
        } else {
            dspInterfaceDownPowerUp[(int)ENUM.POWERUP.PUP_PLUSONE].Disable();
        }
        // The fly swatter is hidden unless the level has a bug-removal goal or the board has at
        // least one cobweb.
        if (!Levels[curlevel].GoalRemoveBugs && WebCount() == 0) {
            dspInterfaceDownPowerUp[(int)ENUM.POWERUP.PUP_FLYSWATTER].Disable();
        }
        // Cut-off marks are recomputed from whatever FeederDir values the board holds at this
        // point.
        SetUpCutOff();
        htpchecked = false;
    }
}
