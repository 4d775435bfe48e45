/*
 * Drives one round of play after a move as a frame-by-frame state machine: `ss` picks the stage
 * and `phase` the step within it, and `gptimer` times the pauses between steps. Matching collects
 * every match into FlowersToMatch, moving waters and special objects, then applies them once
 * blocking specials finish. Feeding refills empty fields from flowers upstream or from spawners
 * along feeder directions, animates them, and returns to Matching. The two alternate until a
 * matching pass finds nothing. After that, WaitForFlowersToFly and CheckForCompletion decide
 * between level complete, retiring finished goal counters and ending the move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GameController : MonoBehaviour
{
	/// <summary>
	/// Phase 0 resolves every current match into pending data without animating it, phase 1 applies
	/// that data once blocking specials are gone, and phase 2 waits for specials, waters and
	/// waiting flowers before switching to feeding.
	/// </summary>
	private void FrameMove_Playing_Matching ()
	{
		if (phase == 0) {
			FlowersToMatch.Clear();
			scoreperflower = SPF_BASE;
			bool anyMatch = false;
			int[] clearDirs = new int[4];
			// Each pass handles one match and empties its fields, so CheckForMatches is rerun
			// until nothing is left. The descending sort puts the entry with the largest m_value
			// first, and that entry becomes the match origin (mi, mj).
			while (CheckForMatches() > 0) {
				anyMatch = true;
				Matches.Sort(new Comparison<PosValue>(CmpPosValueByValD));
				for (int d = 0; d < 4; d++) {
					clearDirs[d] = -1;
				}
				int mi = Matches[0].i;
				int mj = Matches[0].j;
				matchcontainsswap = false;
				int[] dirCounts = new int[4];
				for (int dir = 0; dir < 4; dir++) {
					dirCounts[dir] = MatchesInDir(mi, mj, dir);
				}
				// The direction counts exclude the origin, so horizCount > 1 means at least three
				// in a line. For example, counts of 2 and 1 give horizCount 3, which is a row of
				// four and earns the four-in-a-row bonus below.
				int horizCount = dirCounts[1] + dirCounts[3];
				int vertCount = dirCounts[0] + dirCounts[2];
				int flower = BoardFields[mi, mj].Flower;
				int matchedCount = 1;
				scoreperflower = SPF_BASE;
				bonus4plus = false;
				if (FlowerSet(flower) == FLOWERSET_REGULAR) {
					if (horizCount > 1) {
						matchedCount = matchedCount + horizCount;
						clearDirs[0] = 1;
						clearDirs[1] = 3;
						if (horizCount >= 4) {
							scoreperflower = SPF_FIVER;
							int leftCount = dirCounts[1];
							int rightCount = dirCounts[3];
							int fiverI = mi;
							// Places the fiver near the middle of the run using integer division.
							// With dirCounts[1]=2 and dirCounts[3]=2 it lands on mj. With
							// dirCounts[1]=4 and dirCounts[3]=0 it gives mj - 0 + 2 = mj+2.
							int fiverJ = mj - rightCount + (leftCount + rightCount) / 2;
							GameObject specialObject = new GameObject();
							specialObject.name = string.Format("Special Fiver at [{0},{1}]", fiverI, fiverJ);
							specialObject.transform.parent = AnchorBoard.transform;
							specialObject.transform.localScale = SCALEONE;
							specialObject.transform.localPosition = Vector3.zero;
							Fiver fiver = specialObject.AddComponent<Fiver>();
							fiver.Init(fiverI, fiverJ, FlowerColor(flower));
							SpecialsActive.Add(fiver);
							sfx.Play((int)ENUM.SFX.SFX_ZAP, false, sfxvol, true);
						} else if (vertCount > 1) {
							if (vertCount >= 4) {
								scoreperflower = SPF_FIVER;
								// The column fiver wins here, so only the column is counted and
								// cleared. The row flowers stay on the board and can match again
								// on the next pass.
								matchedCount = 1 + vertCount;
								clearDirs[0] = 0;
								clearDirs[1] = 2;
								int upCount = dirCounts[0];
								int downCount = dirCounts[2];
								int fiverI = mi - upCount + (upCount + downCount) / 2;
								int fiverJ = mj;
								GameObject specialObject = new GameObject();
								specialObject.name = string.Format("Special Fiver at [{0},{1}]", fiverI, fiverJ);
								specialObject.transform.parent = AnchorBoard.transform;
								specialObject.transform.localScale = SCALEONE;
								specialObject.transform.localPosition = Vector3.zero;
								Fiver fiver = specialObject.AddComponent<Fiver>();
								fiver.Init(fiverI, fiverJ, FlowerColor(flower));
								SpecialsActive.Add(fiver);
								sfx.Play((int)ENUM.SFX.SFX_ZAP, false, sfxvol, true);
							} else {
								// A cross clears both lines, so slots 2 and 3 also receive
								// directions. activeDirs records which arms actually hold flowers,
								// so a T or L shape reports only its real arms to the CrossMatch.
								scoreperflower = SPF_CROSS;
								matchedCount = matchedCount + vertCount;
								clearDirs[2] = 0;
								clearDirs[3] = 2;
								bool[] activeDirs = new bool[4];
								for (int dir = 0; dir < 4; dir++) {
									if (dirCounts[dir] > 0) {
										activeDirs[dir] = true;
									} else {
										activeDirs[dir] = false;
									}
								}
								GameObject specialObject = new GameObject(string.Format("CrossMatch at [{0},{1}]", mi, mj));
								CrossMatch crossMatch = specialObject.AddComponent<CrossMatch>();
								crossMatch.Init(mi, mj, FlowerColor(flower));
								crossMatch.Setup(new sCoord(mi, mj), activeDirs);
								SpecialsActive.Add(crossMatch);
								sfx.Play((int)ENUM.SFX.SFX_CROSSMATCH, false, sfxvol, true);
							}
						} else if (horizCount == 3) {
							bonus4plus = true;
							scoreperflower = SPF_4INAROW;
						}
					} else {
						// The row is too short to count, so the column is taken as the match. The
						// column slots are filled even if vertCount is small.
						matchedCount = matchedCount + vertCount;
						clearDirs[0] = 0;
						clearDirs[1] = 2;
						if (vertCount >= 4) {
							scoreperflower = SPF_FIVER;
							int upCount = dirCounts[0];
							int downCount = dirCounts[2];
							int fiverI = mi - upCount + (upCount + downCount) / 2;
							int fiverJ = mj;
							GameObject specialObject = new GameObject();
							specialObject.name = string.Format("Special Fiver at [{0},{1}]", fiverI, fiverJ);
							specialObject.transform.parent = AnchorBoard.transform;
							specialObject.transform.localScale = SCALEONE;
							specialObject.transform.localPosition = Vector3.zero;
							Fiver fiver = specialObject.AddComponent<Fiver>();
							fiver.Init(fiverI, fiverJ, FlowerColor(flower));
							SpecialsActive.Add(fiver);
							sfx.Play((int)ENUM.SFX.SFX_ZAP, false, sfxvol, true);
						} else if (vertCount == 3) {
							bonus4plus = true;
							scoreperflower = SPF_4INAROW;
						}
					}
					// Each listed direction is walked until the first missing field or different
					// colour, not just for the counted length. A greenhouse field is recorded for
					// matching but keeps its flower.
					for (int n = 0; n < 4; n++) {
						if (clearDirs[n] >= 0) {
							int ci = mi;
							int cj = mj;
							while (true) {
								ci += DIRCORDELTA[clearDirs[n], 0];
								cj += DIRCORDELTA[clearDirs[n], 1];
								if (FieldExists(ci, cj) && FlowerColor(BoardFields[ci, cj].Flower) == FlowerColor(flower)) {
									tempCoordList.Add(new sCoord(ci, cj));
									if (!BoardFields[ci, cj].Greenhouse) {
										BoardFields[ci, cj].Flower = -1;
									}
									continue;
								}
								break;
							}
						}
					}
					tempCoordList.Add(new sCoord(mi, mj));
					if (!BoardFields[mi, mj].Greenhouse) {
						BoardFields[mi, mj].Flower = -1;
					}
					// Only a four-in-a-row marks neighbours. A neighbour is marked once per pass
					// and only if its flower is a regular goal resource with a plus below 8.
					if (bonus4plus) {
						for (int dir = 0; dir < 4; dir++) {
							int ni = mi + DIRCORDELTA[dir, 0];
							int nj = mj + DIRCORDELTA[dir, 1];
							if (FieldExists(ni, nj) && !BoardPlusAffected[ni, nj]) {
								int neighborFlower = BoardFields[ni, nj].Flower;
								if (GoalRequiredResources.ContainsKey(neighborFlower) && FlowerSet(neighborFlower) == FLOWERSET_REGULAR && BoardPlusValues[ni, nj] < 8) {
									BoardPlusValues[ni, nj]++;
									BoardPlusAffected[ni, nj] = true;
									dspPluses[ni, nj].Enable();
									// The shown digit is one higher than the stored value because
									// phase 1 adds the second step. For example, stored 0 becomes
									// 1 here and shows 2; phase 1 then makes it 2.
									dspPluses[ni, nj].SetSprite("Digit_Plus_" + (BoardPlusValues[ni, nj] + 1));
								}
							}
						}
						ParticleSystem particleSystem = InstantiateBlastRadial(matParticles_Twinkle, dspFlowers[mi, mj].transform.position, true);
						particleSystem.startSize = 50 * HILOMULT;
						particleSystem.startSpeed = 150 * HILOMULT;
						for (int n = 0; n < 4; n++) {
							// Only the cells within the counted run (dirCounts steps) spread
							// pluses and twinkles, even if the clearing walk went further.
							if (clearDirs[n] >= 0 && dirCounts[clearDirs[n]] > 0) {
								int ci = mi;
								int cj = mj;
								for (int step = 0; step < dirCounts[clearDirs[n]]; step++) {
									ci += DIRCORDELTA[clearDirs[n], 0];
									cj += DIRCORDELTA[clearDirs[n], 1];
									for (int dir = 0; dir < 4; dir++) {
										int ni = ci + DIRCORDELTA[dir, 0];
										int nj = cj + DIRCORDELTA[dir, 1];
										if (FieldExists(ni, nj) && !BoardPlusAffected[ni, nj]) {
											int neighborFlower = BoardFields[ni, nj].Flower;
											if (GoalRequiredResources.ContainsKey(neighborFlower) && FlowerSet(neighborFlower) == FLOWERSET_REGULAR && BoardPlusValues[ni, nj] < 8) {
												BoardPlusValues[ni, nj]++;
												BoardPlusAffected[ni, nj] = true;
												dspPluses[ni, nj].Enable();
												dspPluses[ni, nj].SetSprite("Digit_Plus_" + (BoardPlusValues[ni, nj] + 1));
											}
										}
									}
									particleSystem = InstantiateBlastRadial(matParticles_Twinkle, dspFlowers[ci, cj].transform.position, true);
									particleSystem.startSize = 50 * HILOMULT;
									particleSystem.startSpeed = 200 * HILOMULT;
								}
							}
						}
					}
					// The sort direction by column index depends on whether the goal icon lies
					// left of the origin field. That order fixes which flower gets the smallest
					// delay.
					bool ascending = true;
					if (GoalRequiredResources.ContainsKey(flower) && dspReqRes[flower].transform.position.x < dspBoardBG[mi, mj].transform.position.x) {
						ascending = false;
					}
					if (ascending) {
						tempCoordList.Sort(new Comparison<sCoord>(CmpsCoordIdJa));
					} else {
						tempCoordList.Sort(new Comparison<sCoord>(CmpsCoordIdJd));
					}
					curflyingflowerdelay = 0f;
					foreach (sCoord coord in tempCoordList) {
						// PosValue packs the score per flower into i, the delay in rounded
						// milliseconds into j, and the flower into m_value. Each later coordinate
						// waits one more increment; with an increment of 0.05 s the third gets
						// floor(100 + 0.5) = 100 ms.
						FlowersToMatch[new sCoord(coord.i, coord.j)] = new PosValue(scoreperflower, Mathf.FloorToInt(curflyingflowerdelay * 1000f + 0.5f), flower);
						curflyingflowerdelay += FLYINGFLOWERDELAYINC;
					}
					tempCoordList.Clear();
				} else if (FlowerSet(flower) == FLOWERSET_WATER) {
					int targetI;
					int targetJ;
					if (matchcontainsswap) {
						targetI = swappedcor.i;
						targetJ = swappedcor.j;
					} else {
						targetI = mi;
						targetJ = mj;
					}
					// Rows are cleared, plus the column when both lines qualify; otherwise only
					// the column is cleared.
					if (horizCount > 1) {
						clearDirs[0] = 1;
						clearDirs[1] = 3;
						if (vertCount > 1) {
							clearDirs[2] = 0;
							clearDirs[3] = 2;
						}
					} else {
						clearDirs[0] = 0;
						clearDirs[1] = 2;
					}
					for (int n = 0; n < 4; n++) {
						if (clearDirs[n] >= 0) {
							int ci = mi;
							int cj = mj;
							while (true) {
								ci += DIRCORDELTA[clearDirs[n], 0];
								cj += DIRCORDELTA[clearDirs[n], 1];
								if (FieldExists(ci, cj) && FlowerColor(BoardFields[ci, cj].Flower) == FlowerColor(flower)) {
									CreateMovingWater(new sCoord(ci, cj), new sCoord(targetI, targetJ), flower);
									BoardFields[ci, cj].Flower = -1;
									dspFlowers[ci, cj].Disable();
									AffectAroundMatch(ci, cj);
									AffectField(ci, cj);
									continue;
								}
								break;
							}
						}
					}
					CreateMovingWater(new sCoord(mi, mj), new sCoord(targetI, targetJ), flower);
					BoardFields[mi, mj].Flower = -1;
					dspFlowers[mi, mj].Disable();
					AffectAroundMatch(mi, mj);
					AffectField(mi, mj);
					// The target is recorded so phase 1 leaves its field alone and phase 2 can
					// resolve it once the waters arrive.
					MovedWaters.Add(new PosValue(targetI, targetJ, flower));
				}
				// Cleared after each pass, so the swap position is only available to the pass that
				// handled it first.
				swappedcor.i = -1;
				swappedcor.j = -1;
			}
			curflyingflowerdelay = 0f;
			// With no match this round, the queen bug and spider handlers restart from phase 0 in
			// WaitForFlowersToFly.
			if (!anyMatch) {
				queenbugphase = 0;
				spiderphase = 0;
				ss = SS.SS_PLAYING_WAITFORFLOWERSTOFLY;
				phase = 0;
			} else {
				// The match sound rises with the cascade round and is capped at SFX_MATCH_LAST.
				int sound = (int)ENUM.SFX.SFX_MATCH + matchround;
				if (sound > (int)ENUM.SFX.SFX_MATCH_LAST) {
					sound = (int)ENUM.SFX.SFX_MATCH_LAST;
				}
				sfx.Play(sound, false, sfxvol, true);
				// A tiny timer makes phase 1 act on its first frame without a blocking special.
				gptimer = 0.001f;
				phase++;
			}
		} else if (phase == 1) {
			// Specials whose object name contains CrossMatch or Shears hold up the whole match
			// until they are removed in phase 2. Fivers are named differently and do not block.
			if (SpecialsActive.Count > 0) {
				bool waitForSpecial = false;
				foreach (SpecialFlower special in SpecialsActive) {
					if (special.name.Contains("CrossMatch") || special.name.Contains("Shears")) {
						waitForSpecial = true;
						break;
					}
				}
				if (waitForSpecial) {
					return;
				}
			}
			gptimer -= dt;
			if (gptimer <= 0f) {
				foreach (KeyValuePair<sCoord, PosValue> entry in FlowersToMatch) {
					// The arguments are the field, the flower, the score per flower and the delay
					// converted back to seconds.
					MatchFlower(entry.Key.i, entry.Key.j, entry.Value.m_value, entry.Value.i, entry.Value.j / 1000f);
				}
				foreach (KeyValuePair<sCoord, PosValue> web in RemovedWebs) {
					BoardFields[web.Key.i, web.Key.j].Flower = -1;
				}
				RemovedWebs.Clear();
				for (int f = FlyingFlowers.Count - 1; f >= 0; f--) {
					alInterface.BringToFront(FlyingFlowers[f].sprite);
				}
				// Every water source that is not also a water target is emptied. Targets keep
				// their content for phase 2.
				foreach (MovingWater water in MovingWaters) {
					bool moved = false;
					foreach (PosValue movedWater in MovedWaters) {
						if (water.scsrc.i == movedWater.i && water.scsrc.j == movedWater.j) {
							moved = true;
							break;
						}
					}
					if (!moved) {
						BoardFields[water.scsrc.i, water.scsrc.j].Flower = -1;
					}
				}
				// Each matching step, fields marked in phase 0 gain a second point (capped at 9)
				// and are unmarked, while unmarked fields decay by one. For example, a plus of 2
				// that is not refreshed becomes 1 and then 0, and at 0 its old digit fades out.
				if (Levels[curlevel].GoalRequireResource.Count > 0) {
					int flower;
					for (int bi = 0; bi < BOARDHF; bi++) {
						for (int bj = 0; bj < BOARDWF; bj++) {
							if (BoardFieldExists[bi, bj]) {
								int oldPlus = 0;
								if (BoardPlusAffected[bi, bj]) {
									flower = BoardFields[bi, bj].Flower;
									if (GoalRequiredResources.ContainsKey(BoardFields[bi, bj].Flower) && FlowerSet(flower) == FLOWERSET_REGULAR && BoardPlusValues[bi, bj] < 9) {
										BoardPlusValues[bi, bj]++;
									}
									BoardPlusAffected[bi, bj] = false;
								} else if (BoardPlusValues[bi, bj] > 0) {
									oldPlus = BoardPlusValues[bi, bj];
									BoardPlusValues[bi, bj]--;
								}
								if (BoardPlusValues[bi, bj] > 0) {
									dspPluses[bi, bj].Enable();
									dspPluses[bi, bj].SetSprite("Digit_Plus_" + BoardPlusValues[bi, bj]);
								} else if (dspPluses[bi, bj].isEnabled()) {
									// oldPlus is the value before the decrement, so a plus going
									// from 1 to 0 fades the "Digit_Plus_1" sprite.
									DKSprite fadingPlus = SM.CreateSpriteFromAtlas("Digit_Plus_" + oldPlus, alPluses, AnchorBoard.transform, 1, 0f, 0f);
									fadingPlus.SetPosVec(BoardCor2FlwPos(bi, bj) + PLUSCOORDS);
									fadingPlus.Fade(1f, 0f, 0.15f, ENUM.SAEB.SAEB_DESTROY);
									dspPluses[bi, bj].Disable();
								}
							}
						}
					}
				}
				phase++;
			}
		} else if (phase == 2) {
			if (SpecialsActive.Count > 0) {
				// Finished specials are collected first because SpecialsActive cannot be changed
				// while it is being enumerated.
				killlistsf.Clear();
				foreach (SpecialFlower special in SpecialsActive) {
					if (special.finished) {
						killlistsf.Add(special);
					}
				}
				foreach (SpecialFlower special in killlistsf) {
					SpecialsActive.Remove(special);
				}
			}
			// Targets are resolved only after every moving water has arrived. A target holding
			// flower 6 turns into flower 7; any other target is emptied and sent off as a flying
			// flower scored with SPF_WATERDROP.
			if (MovingWaters.Count == 0 && MovedWaters.Count > 0) {
				foreach (PosValue movedWater in MovedWaters) {
					if (movedWater.m_value == 6) {
						sfx.Play((int)ENUM.SFX.SFX_MATCHWATER, false, sfxvol, true);
						BoardFields[movedWater.i, movedWater.j].Flower = 7;
						dspFlowers[movedWater.i, movedWater.j].Enable();
						dspFlowers[movedWater.i, movedWater.j].SetSprite("Flower07");
					} else {
						sfx.Play((int)ENUM.SFX.SFX_MATCHWATER, false, sfxvol, true);
						dspFlowers[movedWater.i, movedWater.j].Disable();
						BoardFields[movedWater.i, movedWater.j].Flower = -1;
						CreateFlyingFlower(movedWater.i, movedWater.j, movedWater.m_value, GoalRequiredResources.ContainsKey(6), SPF_WATERDROP, 0f);
					}
				}
				MovedWaters.Clear();
			}
			// Feeding starts only when nothing is pending, after the AFTERMATCHPAUSE delay.
			if (SpecialsActive.Count == 0 && MovedWaters.Count == 0 && FlyingFlowersWaiting.Count == 0) {
				if (shouldsetfeeders) {
					SetFeeders();
				}
				gptimer = AFTERMATCHPAUSE;
				ss = SS.SS_PLAYING_FEEDING;
				phase = 0;
			}
		}
	}

	/// <summary>
	/// Phase 0 plans every refill and its waypoint path in one go and writes the new flowers into
	/// the fields at once. Phase 1 animates them, phase 2 pauses before returning to matching.
	/// </summary>
	private void FrameMove_Playing_Feeding ()
	{
		if (phase == 0) {
			gptimer -= dt;
			if (gptimer <= 0f) {
				SFeeds.Clear();
				Feeds.Clear();
				for (int fi = 0; fi < BOARDHF; fi++) {
					for (int fj = 0; fj < BOARDWF; fj++) {
						// Only empty fields that can be fed are queued, meaning those with a
						// feeder direction or a spawner, each with its distance from a spawner.
						if (FieldExists(fi, fj) && BoardFields[fi, fj].Flower < 0 && (BoardFields[fi, fj].FeederDir >= 0 || BoardFields[fi, fj].Spawner)) {
							SFeeds.Add(new FeedItem(default(sCoord), new sCoord(fi, fj), BoardFields[fi, fj].SpawnerDist));
						}
					}
				}
				int feederDir = -1;
				Dictionary<sCoord, int> spawnRows = new Dictionary<sCoord, int>();
				// Each iteration serves the empty field farthest from its spawner. Pulling a
				// flower down re-queues the emptied source with its own, smaller distance, so gaps
				// move toward the spawners until each one is filled by a spawned flower.
				while (SFeeds.Count > 0) {
					SFeeds.Sort(new Comparison<FeedItem>(CmpFeedItemD));
					FeedItem feedItem = SFeeds[0];
					int ci = feedItem.dst.i;
					int cj = feedItem.dst.j;
					// Follows FeederDir from the empty field upstream until it reaches either a
					// field with a flower or a spawner.
					while (true) {
						if (BoardFields[ci, cj].Flower >= 0) {
							AddFeedItem(ci, cj, feedItem.dst.i, feedItem.dst.j, false);
							break;
						}
						if (BoardFields[ci, cj].Spawner) {
							sCoord spawnerCoord = new sCoord(ci, cj);
							if (!spawnRows.ContainsKey(spawnerCoord)) {
								// Spawned flowers start above the spawner in its column, one row
								// further away each time. A spawner in row 0 sends its first
								// flower from row -1 and its second from row -2, so they queue in
								// line.
								spawnRows[spawnerCoord] = ci - 1;
							}
							feedItem.flower = GetNextFlower();
							int spawnRow = spawnRows[spawnerCoord];
							spawnRows[spawnerCoord] = spawnRow - 1;
							feedItem.src = new sCoord(spawnRow, cj);
							feedItem.spawnery = BoardCor2FlwPos(ci, cj).y;
							Feeds.Add(feedItem);
							SFeeds.RemoveAt(0);
							if (Levels[curlevel].GoalRequireResource.Count > 0) {
								// A freshly spawned flower starts without a plus.
								BoardPlusValues[feedItem.dst.i, feedItem.dst.j] = 0;
								dspPluses[feedItem.dst.i, feedItem.dst.j].Disable();
							}
							break;
						}
						feederDir = BoardFields[ci, cj].FeederDir;
						ci += DIRCORDELTA[feederDir, 0];
						cj += DIRCORDELTA[feederDir, 1];
					}
				}
				// The path is built backwards, pushing the destination first, then every field
				// where the feeder direction changes, then the source. Popping therefore yields
				// the source first and the destination last.
				foreach (FeedItem feed in Feeds) {
					feed.path = new Stack<Vector3>();
					int pi = feed.dst.i;
					int pj = feed.dst.j;
					feed.path.Push(BoardCor2FlwPos(pi, pj));
					int pathDir = BoardFields[pi, pj].FeederDir;
					if (BoardFields[pi, pj].Spawner) {
						feed.path.Push(BoardCor2FlwPos(feed.src.i, feed.src.j));
					} else {
						while (true) {
							int di = DIRCORDELTA[pathDir, 0];
							int dj = DIRCORDELTA[pathDir, 1];
							pi += di;
							pj += dj;
							if (pi == feed.src.i && pj == feed.src.j) {
								feed.path.Push(BoardCor2FlwPos(pi, pj));
								break;
							}
							if (BoardFields[pi, pj].Spawner) {
								// The virtual source lies in the spawner's column, so the spawner
								// is pushed as a corner unless the walk is already moving in
								// direction 0.
								if (pathDir != 0) {
									feed.path.Push(BoardCor2FlwPos(pi, pj));
								}
								feed.path.Push(BoardCor2FlwPos(feed.src.i, feed.src.j));
								break;
							}
							if (pathDir != BoardFields[pi, pj].FeederDir) {
								pathDir = BoardFields[pi, pj].FeederDir;
								feed.path.Push(BoardCor2FlwPos(pi, pj));
							}
						}
					}
					pi = feed.dst.i;
					pj = feed.dst.j;
					// The board model is updated immediately, so matching logic sees the final
					// layout while the sprite is still travelling.
					BoardFields[pi, pj].Flower = feed.flower;
					dspFlowers[pi, pj].Enable();
					dspFlowers[pi, pj].SetSprite(string.Format("Flower{0:d2}", feed.flower));
					dspFlowers[pi, pj].SetPosVec(feed.path.Pop());
					feed.curdir = feed.path.Peek() - dspFlowers[pi, pj].transform.localPosition;
					feed.curdir.Normalize();
					// A flower starting beyond the spawner's y is invisible and fades in as it
					// approaches.
					if (BoardCor2FlwPos(feed.src.i, feed.src.j).y > feed.spawnery) {
						dspFlowers[pi, pj].SetAlpha(0f);
					}
				}
				feedspeed = FEEDSTARTSPEED;
				feedingcutoff = false;
				phase++;
			}
		} else if (phase == 1) {
			foreach (FeedItem feed in Feeds) {
				int fi = feed.dst.i;
				int fj = feed.dst.j;
				Vector3 newPos = dspFlowers[fi, fj].transform.localPosition + feed.curdir * feedspeed * dt;
				if (newPos.y <= feed.spawnery) {
					dspFlowers[fi, fj].SetAlpha(1f);
				} else {
					float distAboveSpawner = newPos.y - feed.spawnery;
					// Alpha rises linearly over D = FEEDFLOWERALPHADISTMULT*FIELDH, computed as
					// |dist - D| / D. At dist D/4 the alpha is 0.75.
					if (distAboveSpawner <= FEEDFLOWERALPHADISTMULT * FIELDH) {
						dspFlowers[fi, fj].SetAlpha(Mathf.Abs(distAboveSpawner - FEEDFLOWERALPHADISTMULT * FIELDH) / (FEEDFLOWERALPHADISTMULT * FIELDH));
					}
				}
				Vector3 toTarget = feed.path.Peek() - newPos;
				Vector3 toTargetDir = toTarget;
				toTargetDir.Normalize();
				// A negative dot product means the step overshot the waypoint. The sprite snaps to
				// it, and the overshoot distance is carried along the next leg so speed stays
				// continuous.
				if (Vector3.Dot(feed.curdir, toTargetDir) < 0f) {
					dspFlowers[fi, fj].SetPosVec(feed.path.Pop());
					if (feed.path.Count > 0) {
						feed.curdir = feed.path.Peek() - dspFlowers[fi, fj].transform.localPosition;
						feed.curdir.Normalize();
						dspFlowers[fi, fj].transform.localPosition += feed.curdir * toTarget.magnitude;
					} else {
						killlistfi.Add(feed);
						// On arrival the flower bounces against its feed direction, using
						// direction 0 for spawners, unless feedingcutoff is set.
						if (!feedingcutoff) {
							int bounceDir = BoardFields[fi, fj].FeederDir;
							if (BoardFields[fi, fj].Spawner) {
								bounceDir = 0;
							}
							bounceDir = OPPOSITEDIR[bounceDir];
							dspFlowers[fi, fj].Move(dspFlowers[fi, fj].transform.localPosition, dspFlowers[fi, fj].transform.localPosition + DIRWORLDVEC[bounceDir] * (10f * HILOMULT), BTNJUMPPARTDUR, ENUM.SAEB.SAEB_PINGPONG1);
							Vector3 squash;
							// Even directions squash the y scale and odd directions squash the x
							// scale.
							if (bounceDir % 2 == 0) {
								squash = new Vector3(1f, 0.8f);
							} else {
								squash = new Vector3(0.8f, 1f);
							}
							dspFlowers[fi, fj].Scale(SCALEONE * 1f, squash, BTNJUMPPARTDUR, ENUM.SAEB.SAEB_PINGPONG1);
						}
					}
				} else {
					dspFlowers[fi, fj].SetPosVec(newPos);
				}
			}
			foreach (FeedItem done in killlistfi) {
				Feeds.Remove(done);
			}
			killlistfi.Clear();
			if (Feeds.Count == 0) {
				// If CheckCutOff returns true, the method stays in phase 1, and the same check
				// runs again when Feeds is next empty.
				if (CheckCutOff()) {
					return;
				}
				sfx.Play((int)ENUM.SFX.SFX_FEEDEND, false, sfxvol, true);
				// matchround is capped at 15, which also limits the match sound offset used in
				// Matching.
				matchround++;
				if (matchround > 15) {
					matchround = 15;
				}
				// Every bug sprite is moved back under the board anchor at unit scale on its
				// field.
				for (int bi = 0; bi < BOARDHF; bi++) {
					for (int bj = 0; bj < BOARDWF; bj++) {
						if (FieldExists(bi, bj)) {
							int bug = BoardFields[bi, bj].Bug;
							if (bug > 0) {
								dspBugs[bi, bj].transform.parent = AnchorBoard.transform;
								dspBugs[bi, bj].SetMasterScale(SCALEONE);
								dspBugs[bi, bj].SetPosVec(BoardCor2FlwPos(bi, bj));
							}
						}
					}
				}
				// Each queued bug change replaces the old sprite, triggers BugFlyOut, and shows
				// the bug value stored in the key's m_value on that field.
				foreach (KeyValuePair<PosValue, DKSprite> entry in BugsToRemove) {
					int bugI = entry.Key.i;
					int bugJ = entry.Key.j;
					SM.DestroySprite(entry.Value);
					BugFlyOut(bugI, bugJ);
					if (dspBugs[bugI, bugJ] == null) {
						dspBugs[bugI, bugJ] = SM.CreateSpriteFromAtlas("Bug" + entry.Key.m_value, alBugs, AnchorBoard.transform, 1, 0f, 0f);
					} else {
						dspBugs[bugI, bugJ].Enable();
						dspBugs[bugI, bugJ].SetSprite("Bug" + entry.Key.m_value);
					}
					dspBugs[bugI, bugJ].name = string.Format("spBugs[{0},{1}]", bugI, bugJ);
					dspBugs[bugI, bugJ].SetPosVec(BoardCor2FlwPos(bugI, bugJ));
					BoardFields[bugI, bugJ].Bug = entry.Key.m_value;
				}
				BugsToRemove.Clear();
				// After a 0.2 s pause, Matching runs again to catch cascades created by the
				// refill.
				gptimer = 0.2f;
				phase++;
			} else {
				// Flowers accelerate while any are still moving, up to FEEDMAXSPEED.
				feedspeed += FEEDACCELERATION * dt;
				if (feedspeed > FEEDMAXSPEED) {
					feedspeed = FEEDMAXSPEED;
				}
			}
		} else if (phase == 2) {
			gptimer -= dt;
			if (gptimer <= 0f) {
				ss = SS.SS_PLAYING_MATCHING;
				phase = 0;
			}
		}
	}

	/// <summary>
	/// Waits until queen bug and spider handling report done and no flowers are flying, then moves
	/// on to the completion check.
	/// </summary>
	private void FrameMove_Playing_WaitForFlowersToFly ()
	{
		if (phase == 0) {
			// Both handlers are called every frame even when the first is not ready, so they
			// advance together.
			bool ready = true;
			if (!HandleQueenBugs()) {
				ready = false;
			}
			if (!HandleSpider()) {
				ready = false;
			}
			if (!ready) {
				return;
			}
			if (FlyingFlowers.Count == 0) {
				// A goal counter at zero removes the remaining pause; otherwise whatever gptimer
				// still holds is used.
				foreach (KeyValuePair<int, DKNumber> req in nReqRes) {
					if (req.Value.Value == 0) {
						gptimer = 0f;
						break;
					}
				}
				ss = SS.SS_PLAYING_CHECKFORCOMPLETION;
				phase = 0;
			}
		}
	}

	private void FrameMove_Playing_CheckForCompletion ()
	{
		// Any remaining goal counter, even one at zero, blocks completion. Jelly and bug goals are
		// checked only when no counters remain.
		if (phase == 0) {
			gptimer -= dt;
			if (gptimer <= 0f) {
				bool complete = true;
				if (nReqRes.Count > 0) {
					complete = false;
				} else {
					if (Levels[curlevel].GoalClearJelly) {
						for (int i = 0; i < BOARDHF; i++) {
							for (int j = 0; j < BOARDWF; j++) {
								if (FieldExists(i, j) && BoardFields[i, j].Jelly > 0) {
									complete = false;
									// Setting the outer index to BOARDHF ends the outer loop as
									// well as the inner one.
									i = BOARDHF;
									break;
								}
							}
						}
					}
					if (complete && Levels[curlevel].GoalRemoveBugs) {
						for (int k = 0; k < BOARDHF; k++) {
							for (int l = 0; l < BOARDWF; l++) {
								if (FieldExists(k, l) && BoardFields[k, l].Bug > 0) {
									complete = false;
									k = BOARDHF;
									break;
								}
							}
						}
					}
				}
				// Once no regular goal flower is still needed, the plus-one power-up button fades
				// out.
				bool needsPowerUp = false;
				foreach (KeyValuePair<int, int> resource in GoalRequiredResources) {
					if (FlowerSet(resource.Key) == FLOWERSET_REGULAR && resource.Value > 0) {
						needsPowerUp = true;
						break;
					}
				}
				if (!needsPowerUp && dspInterfaceDownPowerUp[(int)ENUM.POWERUP.PUP_PLUSONE].isEnabled()) {
					dspInterfaceDownPowerUp[(int)ENUM.POWERUP.PUP_PLUSONE].Fade(1f, 0f, 0.5f, ENUM.SAEB.SAEB_DISABLE);
				}
				if (complete) {
					ss = SS.SS_PLAYING_LEVELCOMPLETE;
					phase = 0;
				} else {
					killlistint.Clear();
					// Each counter that reached zero is freed, its icon is hidden, and all pluses
					// on that flower are cleared. Its key is collected in killlistint, which
					// decides the next state.
					foreach (KeyValuePair<int, DKNumber> req in nReqRes) {
						if (req.Value.Value == 0) {
							req.Value.Free(true);
							int flower = req.Key;
							killlistint.Add(flower);
							sfx.Play((int)ENUM.SFX.SFX_REQRESGOINGDOWN, false, sfxvol, true);
							dspReqRes[flower].ScaleListSet(SCALEHIDELIST);
							dspReqRes[flower].ScaleListExecute(ENUM.SAEB.SAEB_DISABLE);
							for (int m = 0; m < BOARDHF; m++) {
								for (int n = 0; n < BOARDWF; n++) {
									if (FieldExists(m, n) && BoardFields[m, n].Flower == flower) {
										if (BoardPlusValues[m, n] > 0) {
											DKSprite fadingPlus = SM.CreateSpriteFromAtlas("Digit_Plus_" + BoardPlusValues[m, n], alPluses, AnchorBoard.transform, 1, 0f, 0f);
											fadingPlus.SetPosVec(BoardCor2FlwPos(m, n) + PLUSCOORDS);
											fadingPlus.Fade(1f, 0f, 0.15f, ENUM.SAEB.SAEB_DESTROY);
											BoardPlusValues[m, n] = 0;
										}
										dspPluses[m, n].Disable();
									}
								}
							}
							// The plus held in the hand is dropped too when it belongs to the
							// retired flower.
							if (handflower == flower) {
								handplus = 0;
								dspHandPlus.Fade(1f, 0f, 0.15f, ENUM.SAEB.SAEB_DISABLE);
							}
						}
					}
					// Retiring counters are played out first; otherwise the move ends.
					if (killlistint.Count > 0) {
						ss = SS.SS_PLAYING_REQFLOWERSDISAPPEARING;
						phase = 0;
					} else {
						ss = SS.SS_PLAYING_MOVEDONE;
						phase = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Queues the flower at (si, sj) to slide into the empty field (di, dj); the source is emptied.
	/// A normal feed takes the destination off SFeeds and puts the emptied source on it in turn, so
	/// the queue shrinks while the source is fed from further up; a cut-off move does neither.
	/// </summary>
	private void AddFeedItem (int si, int sj, int di, int dj, bool cutoff)
	{
		FeedItem feedItem = new FeedItem(new sCoord(si, sj), new sCoord(di, dj), BoardFields[di, dj].SpawnerDist);
		feedItem.flower = BoardFields[si, sj].Flower;
		BoardFields[si, sj].Flower = -1;
		dspFlowers[si, sj].Disable();
		// A plus value travels with its flower, and the source's plus is cleared.
		if (Levels[curlevel].GoalRequireResource.Count > 0) {
			BoardPlusValues[di, dj] = BoardPlusValues[si, sj];
			BoardPlusValues[si, sj] = 0;
			dspPluses[si, sj].Disable();
			dspPluses[di, dj].Disable();
			if (BoardPlusValues[di, dj] > 0) {
				dspPluses[di, dj].Enable();
				dspPluses[di, dj].SetSprite("Digit_Plus_" + BoardPlusValues[di, dj]);
			}
		}
		Feeds.Add(feedItem);
		if (!cutoff) {
			// For a normal feed, SFeeds[0] must be the destination entry, which holds right after
			// the sort in Feeding. The emptied source is queued as a new gap.
			SFeeds.RemoveAt(0);
			SFeeds.Add(new FeedItem(default(sCoord), new sCoord(si, sj), BoardFields[si, sj].SpawnerDist));
		}
	}

	/// <summary>
	/// Farthest from its spawner first.
	/// </summary>
	private int CmpFeedItemD (FeedItem a, FeedItem b)
	{
		return b.dist.CompareTo(a.dist);
	}

	private int CmpPosValueByValA (PosValue a, PosValue b)
	{
		// Orders ascending by m_value.
		return a.m_value.CompareTo(b.m_value);
	}

	private int CmpPosValueByValD (PosValue a, PosValue b)
	{
		// Orders descending by m_value, so Matching picks the largest entry first.
		return b.m_value.CompareTo(a.m_value);
	}

	private int CmpsCoordIdJa (sCoord a, sCoord b)
	{
		// Only the column index is compared, and List.Sort is not stable, so coordinates sharing a
		// column, as in a vertical match, come out in no fixed order.
		return a.j.CompareTo(b.j);
	}

	private int CmpsCoordIdJd (sCoord a, sCoord b)
	{
		return b.j.CompareTo(a.j);
	}
}
