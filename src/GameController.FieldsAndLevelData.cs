/*
 * Runs the per-level side of the match game: tearing a level down, tracking which resources
 * earlier levels of the stage unlocked, choosing the flower in the player's hand, finding the
 * board cells where it can be played, and applying the effects of a match to each field and its
 * neighbours. A match flows from MatchFlower or DestroyFlower into DisposeFlower, which spawns
 * flying flowers and calls AffectField, and AffectField dispatches to the greenhouse, rock and
 * spade, jelly, bug and web handlers. AffectAroundMatch applies the lighter effects to the
 * neighbours. These handlers share the BoardFields grid and its parallel sprite arrays, and they
 * raise flags such as shouldsetfeeders that are not read here. Level and garden data come from
 * XML, first from the persistent copy and otherwise from a bundled resource, and SaveLevels writes
 * levels back in the same layout; LoadGardens relies on the NUMSTAGES value that LoadLevels sets,
 * so levels must load first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public partial class GameController : MonoBehaviour {
	
	/// <summary>
	/// Drops every reference the level held so that a new level or the menu can start from nothing.
	/// Only the background sprite and the two power-up buttons are released explicitly; everything
	/// else is cleared from its sprite list or nulled. SM.Purge runs last, so it sees the state
	/// after all these references are gone.
	/// </summary>
	private void FreeCurrentLevel ()
	{	
		// Always destroy all GameObjects
			
		// Background
		if (dspSBG != null)
		{
			SM.DestroySprite(dspSBG);
			dspSBG = null;
		}

		// Board
		alBoard.Clear ();
		// The background grid is BOARDHF+2 by BOARDWF+2, a one-field ring around the playable
		// board, so these loops use wider bounds than the feature loops further down.
		for (int i = 0; i < BOARDHF + 2; i++)
		{
			for (int j = 0; j < BOARDWF + 2; j++)
			{
				dspBoardBG [i,j] = null;
			}
		}
		
		// Interface
		alInterface.Clear ();
		dspInterfaceUp = dspInterfaceUpSky = dspInterfaceUpRight = dspInterfaceUpGrass = dspInterfaceUpBoard = dspMovesBlink = null;
		dspReqRes.Clear ();
		nReqRes.Clear ();
		for (int i = 0; i < REGULARFLOWERS; i++)
		{
			dspFlowerBox [i] = null;
			dspFlowerSticker [i] = null;
		}
		dspWateringCanCollected = null;
		dspRocksCollected = null;
		dspSpadeCollected = null;
		nMovesLeft = null;
		nScore = null;
		dspScoreBar = null;
		for (int i = 0; i < 3; i++)
		{
			dspInterfaceStars [i] = null;
		}
		dspInterfaceDownAnchor = null;
		dspInterfaceDown = null;
		dspInGameSettings = null;
		dspInterfaceDownHand = null;
		for (int i = 0; i < NUMPOWERUPS; i++)
		{
			dspInterfaceDownPowerUpBG [i] = null;
			dspInterfaceDownPowerUp [i] = null;
		}
		if (dgbInterfaceDownPowerUpBtnDoIt != null) dgbInterfaceDownPowerUpBtnDoIt.Free ();
		if (dgbInterfaceDownPowerUpBtnDont != null) dgbInterfaceDownPowerUpBtnDont.Free ();
		dgbInterfaceDownPowerUpBtnDoIt = dgbInterfaceDownPowerUpBtnDont = null;
		dspHand = dspHandPlus = null;

		// Flowers
		alFlowers.Clear ();

		// Features
		alGreenhouses.Clear ();
		alBugs.Clear ();
		alPluses.Clear ();

		// Sprites
		for (int i = 0; i < BOARDHF; i++)
		{
			for (int j = 0; j < BOARDWF; j++)
			{
				dspBoardFeature [i,j] = null;
				dspFlowers [i,j] = dspBugs [i,j] = dspPluses [i,j] = dspGreenhouses [i,j] = dspCobwebs [i,j] = null;
			}
		}
		dspSpider = null;

		// Purge
		SM.Purge ();
		
	}
	
	/// <summary>
	/// Rebuilds which resources were goals in the finished levels of the current stage. All slots
	/// are reset to -1 first. Each regular flower those levels required then takes the next free
	/// slot, in order of first appearance, while water, rock and spade requirements only set their
	/// flags.
	/// </summary>
	private void UpdateInterfaceUpResources ()
	{
		for (int i = 0; i < REGULARFLOWERS; i++)
		{
			flowerbox [i] = -1;
		}
		wateringcancollected = rockscollected = spadecollected = false;
		int c = 0;
		// Walks the levels of the current stage that come before curlevel. With LEVELSPERSTAGE of
		// 10 and curstage 2 the range is 11 to 20, and with curlevel 14 only levels 11, 12 and 13
		// are read; numbering starts at 1 because Levels[0] is the placeholder level.
		for (int i = (curstage - 1) * LEVELSPERSTAGE + 1; i < curstage * LEVELSPERSTAGE + 1; i++)
		{
			if (i >= curlevel) break;
			foreach (KeyValuePair <int, int> kvp in Levels [i].GoalRequireResource)
			{
				int s = FlowerSet(kvp.Key);
				if (s == FLOWERSET_REGULAR)							// Flower
				{
					// FlowerBoxInd returns -1 while the flower has no slot, so a flower required
					// by several levels is stored only once.
					if (FlowerBoxInd(kvp.Key) < 0)
					{
						flowerbox[c] = kvp.Key;
						c++;
					}
				}
				else if (s == FLOWERSET_WATER) wateringcancollected = true;	// Watering can
				else if (s == FLOWERSET_ROCK) rockscollected = true;		// Rocks
				else if (s == FLOWERSET_SPADE) spadecollected = true;		// Spade
			}
		}

	}
	
	/// <summary>
	/// Linear search of flowerbox that returns the slot holding flw, or -1. Empty slots hold -1, so
	/// asking for -1 returns the first empty slot.
	/// </summary>
	public int FlowerBoxInd (int flw)
	{
		for (int i = 0; i < REGULARFLOWERS; i++)
		{
			if (flowerbox[i] == flw) return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Starts the hand for a new level and returns false when no spawning flower has any move on
	/// the board. Moves cannot be empty when the random hint is drawn, because AdjustHand only
	/// returns true after FindMoves counted at least one move.
	/// </summary>
	private bool InitHand ()
	{
		// A new level starts with no plus in the hand.
		handplus = 0;
		handflower = GetNextFlower ();
		if (AdjustHand ())
		{
			hinttimer = HINTDELAY;
			scHint = Moves [UnityEngine.Random.Range (0, Moves.Count)];
			dspHand.Enable ();
			return true;
		}
		else return false;
	}
	
	/// <summary>
	/// Keeps the hand flower if FindMoves finds a move for it; otherwise it cycles through
	/// SpawningFlowers, making at most SpawningFlowers.Length attempts, and every change of flower
	/// drops the plus. FindMoves reads handflower, so changing it before the next pass is what
	/// makes each attempt test a new flower.
	/// </summary>
	private bool AdjustHand ()
	{
		// Search available matches for selected flower
		// If not found, search for next available flower
		// If none found, return false, ending current level
		
		bool movefound = false;
		int c = 0;
		// f stays -1 when the hand flower is not a spawning flower, so the first advance, (f + 1)
		// % Length, picks index 0. With 4 spawning flowers and f = 3, the next try is also index
		// 0.
		int f = -1;
		for (int i = 0; i < SpawningFlowers.Length; i++)
		{
			if (handflower == SpawningFlowers[i])
			{
				f = i;
				break;
			}
		}
		while (c < SpawningFlowers.Length)
		{
			if (FindMoves() > 0)
			{
				movefound = true;
				break;
			}
			else
			{
				handplus = 0;
				if (dspHandPlus != null) dspHandPlus.Disable ();
				f = (f + 1) % SpawningFlowers.Length;				
				handflower = SpawningFlowers [f];				
			}
			c++;
		}
		if (movefound)
		{
			// The hand sprite is created only once, on the first success, under the lower
			// interface anchor with a hidden plus sprite as its child; later calls only swap its
			// image. Ids are formatted with two digits, so flower 7 uses the atlas sprite
			// Flower07.
			if (dspHand == null)
			{			
				dspHand = SM.CreateSpriteFromAtlas (String.Format("Flower{0:d2}", handflower), alInterface, dspInterfaceDownAnchor.transform, 1, 0, 0);
				dspHand.name = "spHand";
				dspHand.SetPosVec (handpos);
				dspHand. SetScale (HANDSMALLSCALE);
				if (dspHandPlus != null) SM.DestroySprite (dspHandPlus);				
				dspHandPlus = SM.CreateSpriteFromAtlas ("Digit_Plus_0", alInterface, dspHand.transform, 1, 0, 0);
				dspHandPlus.name = "spHandPlus";
				dspHandPlus.SetPosVec (PLUSCOORDS);
				dspHandPlus.Disable ();
			}
			else
			{
				dspHand. SetSprite (String.Format("Flower{0:d2}", handflower));
			}	
			return true;
		}
		else return false;
	}
	
	/// <summary>
	/// Fills Moves with the board cells where the hand flower can be played and returns how many
	/// there are. CheckForMatches runs before the scan, and the first branch reads BoardMatches for
	/// each of the four directions.
	/// </summary>
	private int FindMoves ()
	{			
		CheckForMatches ();
		Moves.Clear ();
		int nexti;
		int nextj;
		int i, j;
		for (i = 0; i < BOARDHF; i++)
		{
			for (j = 0; j < BOARDWF; j++)
			{
				if (BoardFieldExists [i,j])
				{
					// Case one is a field that already holds the hand colour. For each direction r
					// whose BoardMatches entry is positive, the neighbour on the opposite side is
					// the candidate. It counts only if it holds a mobile flower under neither a
					// greenhouse nor a cobweb.
					if (FlowerColor (BoardFields[i,j].Flower) == FlowerColor (handflower))		// Match in the least one direction
					{
						for (int r = 0; r < 4; r++)
						{
							if (BoardMatches [i,j,r] > 0)
							{
								nexti = i + DIRCORDELTA[OPPOSITEDIR[r],0];
								nextj = j + DIRCORDELTA[OPPOSITEDIR[r],1];
								if (FieldExists (nexti, nextj))
								{
									if (BoardFields[nexti, nextj].Flower >= 0)
									{
										if (FlowerIsMobile (BoardFields[nexti,nextj].Flower))
										{
											if (!BoardFields[nexti,nextj].Greenhouse)
											{
												if (!BoardFields[nexti,nextj].Cobweb)
												{
													AddMove (new sCoord (nexti, nextj));
												}
											}
										}
									}
								}
							}
						}
					}
					else if (BoardFields[i,j].Flower >= 0)				// No match in any direction
					{
						// Case two is a field with a flower of another colour. It counts when it
						// is mobile and free and both of its neighbours along direction 0 and its
						// opposite, or along direction 1 and its opposite, hold the hand colour.
						if (FlowerIsMobile (BoardFields[i,j].Flower))		// Check all four directions next move
						{
							if ((!BoardFields[i,j].Greenhouse) && (!BoardFields[i,j].Cobweb))
							{
								nexti = i + DIRCORDELTA[0,0];
								nextj = j + DIRCORDELTA[0,1];
								// scheduled skips the direction-1 test once direction 0 has added
								// this field; AddMove would also ignore the repeat.
								bool scheduled = false;
								if (FieldExists (nexti, nextj))
								{
									if (FlowerColor (BoardFields[nexti,nextj].Flower) == FlowerColor (handflower))
									{
										nexti = i + DIRCORDELTA[OPPOSITEDIR[0],0];
										nextj = j + DIRCORDELTA[OPPOSITEDIR[0],1];
										if (FieldExists (nexti, nextj))
										{
											if (FlowerColor (BoardFields[nexti,nextj].Flower) ==
											    FlowerColor (handflower))
											{
												AddMove (new sCoord (i, j));
												scheduled = true;
											}
										}
									}
								}
								nexti = i + DIRCORDELTA[1,0];
								nextj = j + DIRCORDELTA[1,1];
								if ((FieldExists (nexti, nextj)) && (!scheduled))
								{
									if (FlowerColor (BoardFields[nexti,nextj].Flower) == FlowerColor (handflower))
									{
										nexti = i + DIRCORDELTA[OPPOSITEDIR[1],0];
										nextj = j + DIRCORDELTA[OPPOSITEDIR[1],1];
										if (FieldExists (nexti, nextj))
										{
											if (FlowerColor (BoardFields[nexti,nextj].Flower) ==
											    FlowerColor (handflower))
											{
												AddMove (new sCoord (i, j));
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return Moves.Count;
	}
	
	/// <summary>
	/// Appends a coordinate unless an equal (i, j) is already in Moves, so each field appears once
	/// however many directions qualify it. The check is a linear scan over the list.
	/// </summary>
	private void AddMove (sCoord move)
	{
		if (Moves.Count > 0)
		{
			for (int i = 0; i < Moves.Count; i++)
			{
				if (Moves[i].i == move.i) 
				{
					if (Moves[i].j == move.j)
					{
						return;		// No need to add
					}
				}
			}
		}
		Moves.Add (move);
	}
	
	/// <summary>
	/// Handles a flower taken by a match. A greenhouse shields the field: the flower sprite stays,
	/// the neighbours are not affected, and DisposeFlower then only reaches AffectField, which
	/// breaks the glass.
	/// </summary>
	private void MatchFlower (int i, int j, int flower, int score, float delay = 0)
	{
		if (!BoardFields[i,j].Greenhouse)
		{
			dspFlowers [i,j].Disable ();
			AffectAroundMatch (i,j);
		}
		DisposeFlower (i, j, flower, score, delay);
	}

	/// <summary>
	/// Removes whatever an effect hits at (i, j), and ignores coordinates off the board. Regular
	/// flowers are disposed, rocks and spades take one hit through AffectField, and an empty field
	/// only loses its cobweb.
	/// </summary>
	public void DestroyFlower (int i, int j, int score, bool createflying = true)
	{
		if (FieldExists (i, j))
		{
			int flower = BoardFields [i, j].Flower;
			int set = FlowerSet (flower);
			if (flower >= 0)
			{
				if (set == FLOWERSET_REGULAR)	// Plain flower
				{
					if (!BoardFields[i,j].Greenhouse)
					{
						// Bring to front a few last flying flowers
						for (int v = FlyingFlowers.Count - 1; v >= 0; v--)
						{
							alInterface.BringToFront (FlyingFlowers[v].sprite);
						}											
					}
					DisposeFlower (i, j, flower, score, createflying: createflying);
				}
				else if (set == FLOWERSET_ROCK)	// Rock flower
				{
					AffectField (i, j);
				}
				else if (set == FLOWERSET_SPADE)	// Spade flower
				{
					AffectField (i, j);
				}
			}
			else		// Field disappears
			{
				// Unlike AffectWeb, clearing the cobweb on this path adds no SCORE_WEB and records
				// nothing in RemovedWebs.
				if (BoardFields [i,j].Cobweb)
				{
					BoardFields [i,j].Cobweb = false;
					dspFlowers [i,j].transform.Find ("spCobweb").gameObject.GetComponent <DKSprite> ().Fade (1.0f, 0, 0.2f, ENUM.SAEB.SAEB_DESTROY);
					shouldsetfeeders = true;					
					shouldweaveweb = false;
				}
			}
		}
	}

	/// <summary>
	/// Empties a field whose flower was used. When createflying is set, the flying flower counts
	/// toward the goal only if its id is a key of GoalRequiredResources. AffectField runs even on a
	/// greenhouse field, where it breaks the glass instead of emptying the field.
	/// </summary>
	public void DisposeFlower (int i, int j, int flower, int score, float delay = 0, bool createflying = true)
	{
		if (!BoardFields[i,j].Greenhouse)
		{
			if (FlowerSet (flower) == FLOWERSET_REGULAR)
			{
				// A regular flower counts 1 + the field's plus value, so a plus value of 2 counts
				// 3. This has to read BoardPlusValues before CreateFlyingFlower runs, because that
				// call sets it to zero.
				CollectedFlowers [flower] += 1 + BoardPlusValues [i,j];
			}
			if (createflying)
			{
				// Disposal of flower
				if (GoalRequiredResources.ContainsKey (flower))
				{
					CreateFlyingFlower (i, j, flower, true, score, delay);
				}
				else
				{
					CreateFlyingFlower (i, j, flower, false, score, delay);
				}
			}
			BoardFields[i,j].Flower = -1;
			dspFlowers [i,j].Disable ();
			BoardPlusAffected[i,j] = false;

			// CreateFlyingFlower has already zeroed the plus value when it ran; this reset covers
			// the createflying = false path.
			BoardPlusValues [i,j] = 0;
			if (dspPluses [i,j] != null) dspPluses [i,j]. Disable ();
		}
		AffectField (i, j);
	}
	
	/// <summary>
	/// Spawns a FlyingFlower on a new GameObject and registers it in both FlyingFlowers and
	/// FlyingFlowersWaiting. A required flower carries 1 + the field's plus value as its amount and
	/// a cosmetic one carries 1; in both cases the plus on the field is then used up.
	/// </summary>
	private void CreateFlyingFlower (int i, int j, int flower, bool req, int score, float delay = 0)
	{
		GameObject go = new GameObject ("Flying Flower [" + i + "," + j + "]");
		FlyingFlower ff = go.AddComponent <FlyingFlower> ();
		if (req)
		{
			// for requirement counting
			// 1 extra unit for every PLUS affecting current location
			ff.Init (i, j, flower, true, 1 + BoardPlusValues[i,j], score, delay);
		}
		else
		{
			// for cosmetics
			ff.Init (i, j, flower, false, 1, score, delay);
		}
		BoardPlusValues[i,j] = 0;
		if (dspPluses[i,j] != null) dspPluses[i,j].Disable ();
		FlyingFlowers.Add (ff);
		FlyingFlowersWaiting.Add (ff);
	}
	
	/// <summary>
	/// Spawns a MovingWater object that runs from src to dst, names it after its destination and
	/// keeps it in MovingWaters.
	/// </summary>
	private void CreateMovingWater (sCoord src, sCoord dst, int flower)
	{
		GameObject go = new GameObject ("Moving Water [" + dst.i + "," + dst.j + "]");
		MovingWater mw = go.AddComponent <MovingWater> ();
		mw.Init (src, dst, flower);
		MovingWaters.Add (mw);

	}
	
	/// <summary>
	/// Applies the side effects of a match to each of the four orthogonal neighbours that exists.
	/// Neighbours are marked plus-affected only on levels with resource goals, and only rocks,
	/// spades and cobwebs react; jelly, bugs and greenhouses are handled through AffectField on the
	/// matched field itself.
	/// </summary>
	public void AffectAroundMatch (int i, int j)
	{
		int a, b;
		for (int v = 0; v < 4; v++)
		{
			a = i + DIRCORDELTA [v, 0];
			b = j + DIRCORDELTA [v, 1];
			if (FieldExists (a, b))
			{
				if (Levels[curlevel].GoalRequireResource.Count > 0)
				{
					BoardPlusAffected [a, b] = true;
				}
				AffectRockAndSpade (a, b);
				AffectWeb (a, b);
			}
		}
	}
	
	/// <summary>
	/// A greenhouse absorbs the whole hit: when one breaks, the rock, jelly, bug and web handlers
	/// are skipped for this field on this call.
	/// </summary>
	public void AffectField (int i, int j)
	{
		// It assumes no more than one feature on every field
		if (!AffectGreenHouse(i, j))
		{
			AffectRockAndSpade (i, j);
			AffectJelly (i, j);
			AffectBugs (i, j);
			AffectWeb (i, j);
		}
	}
	
	/// <summary>
	/// Breaks the greenhouse at (i, j) with a fade, a glass blast, a sound and SCORE_GREENHOUSE,
	/// and returns true. When there is none, it does nothing and returns false.
	/// </summary>
	public bool AffectGreenHouse (int i, int j)
	{
		if (BoardFields[i,j].Greenhouse)
		{
			BoardFields[i,j].Greenhouse = false;
			dspGreenhouses[i,j].Fade (GREENHOUSEALPHA, 0, 0.2f, ENUM.SAEB.SAEB_DESTROY);
			InstantiateBlast (matParticles_Glass, dspGreenhouses[i,j].transform.position);
			sfx.Play((int)ENUM.SFX.SFX_GLASSBREAK, false, sfxvol);
			AddScore (SCORE_GREENHOUSE);
			shouldsetfeeders = true;
			return true;
		}
		else return false;
	}
	
	/// <summary>
	/// A hit advances a rock or spade to the next flower id, and the new id also selects the
	/// sprite. At 11 for rocks or 15 for spades, the field is emptied and the piece flies off as a
	/// required resource with its final score. For example, a rock at 10 becomes 11 and is removed;
	/// before that point each hit only swaps the id and sprite and adds SPF_ROCK or SPF_SPADE.
	/// </summary>
	public void AffectRockAndSpade (int i, int j)
	{
		int fl = BoardFields [i,j].Flower;
		if (FlowerSet (fl) == FLOWERSET_ROCK)
		{
			sfx.Play((int)ENUM.SFX.SFX_MATCHROCK, false, sfxvol);
			fl++;
			if (fl == 11)
			{
				//	2	FLOWER11	ROCK5DONE
				//	2	FLOWER15	SPADE5DONE
				BoardFields [i,j].Flower = -1;
				dspFlowers [i,j].Disable ();
				CreateFlyingFlower (i, j, fl, true, SPF_ROCK_FINAL);
				InstantiateBlast (matParticles_Leaf, dspFlowers[i,j].transform.position);
				// SetFeeders is called at once here, instead of through the shouldsetfeeders flag
				// that the greenhouse and web handlers raise.
				SetFeeders ();
			}
			else
			{
				BoardFields [i,j].Flower = fl;
				dspFlowers [i,j].SetSprite (String.Format("Flower{0:d2}", fl));
				InstantiateBlast (matParticles_Leaf, dspFlowers[i,j].transform.position);
				AddScore (SPF_ROCK);
			}
		}
		else if (FlowerSet (fl) == FLOWERSET_SPADE)
		{
			sfx.Play((int)ENUM.SFX.SFX_MATCHSPADE, false, sfxvol);
			fl++;
			if (fl == 15)
			{
				BoardFields [i,j].Flower = -1;
				dspFlowers [i,j].Disable ();
				CreateFlyingFlower (i, j, fl, true, SPF_SPADE_FINAL);
				InstantiateBlast (matParticles_Wood, dspFlowers[i,j].transform.position);
				SetFeeders ();
			}
			else
			{
				BoardFields [i,j].Flower = fl;
				dspFlowers [i,j].SetSprite (String.Format("Flower{0:d2}", fl));
				InstantiateBlast (matParticles_Wood, dspFlowers[i,j].transform.position);
				AddScore (SPF_SPADE);
			}
		}
	}
	
	/// <summary>
	/// Jelly counts the hits left. At 2, a hit drops it to 1, switches the field sprite to Jelly1,
	/// fades a temporary Jelly2 copy over it and scores SCORE_CRACK. At 1, a hit drops it to 0,
	/// fades out and destroys the sprite, nulls the reference and scores SCORE_DIRT.
	/// </summary>
	public void AffectJelly (int i, int j)
	{
		if (BoardFields[i,j].Jelly > 0)
		{
			BoardFields[i,j].Jelly--;
			if (BoardFields[i,j].Jelly == 1)
			{
				dspBoardFeature[i,j].SetSprite ("Jelly1");
				// just a trick to let the jelly fade instead of featuring an instant switch
				DKSprite jelly = SM.CreateSpriteFromAtlas ("Jelly2", alBoard, AnchorBoard.transform, 1, 0, 0);
				jelly.SetPosVec (BoardCor2FldPos (i, j));
				jelly.Fade (1.0f, 0, 0.3f, ENUM.SAEB.SAEB_DESTROY);
				AddScore (SCORE_CRACK);
			}
			else
			{
				dspBoardFeature[i,j].Fade (1.0f, 0, 0.3f, ENUM.SAEB.SAEB_DESTROY);
				dspBoardFeature[i,j] = null;
				AddScore (SCORE_DIRT);
			}
		}
	}
	
	/// <summary>
	/// Bug values work as follows: 1 flies out, scores SCORE_BUG and sets somebugsremoved; 2 drops
	/// to 1 with the Bug1 sprite and SCORE_BUG_CAPTAIN; 3 becomes 4 with a looping Dizziness
	/// animation and BoardQueenBugCnt set to 3; 4 only resets that count to 3. Hits on the queen
	/// add no score here.
	/// </summary>
	public void AffectBugs (int i, int j)
	{				
		if (BoardFields[i,j].Bug > 0)
		{
			if (BoardFields[i,j].Bug == 1)	// Single Bug
			{
				BugFlyOut (i, j);
				AddScore (SCORE_BUG);
				somebugsremoved = true;
			}
			else if (BoardFields[i,j].Bug == 2)	// Captain Bug
			{
				BoardFields[i,j].Bug--;
				dspBugs[i,j].SetSprite ("Bug1");
				AddScore (SCORE_BUG_CAPTAIN);
			}
			else if (BoardFields[i,j].Bug == 3)		// Queen Bug single
			{
				BoardFields[i,j].Bug = 4;
				dspBugs[i,j].SetSprite ("Bug4");
				BoardQueenBugCnt[i,j] = 3;
				// Add Dizziness stars animation
				DKSprite dds = SM.CreateSpriteFromAtlas ("Dizziness00", alBugs, dspBugs[i,j].transform, 1, 0, 0);
				dds.SetPosVec (new Vector3(0,30) * HILOMULT);
				dds.Animate ("Dizziness", 2, 0, 11, 0.5f, ENUM.SAEB.SAEB_LOOP);
			}
			else if (BoardFields[i,j].Bug == 4)		// Queen Bug in pair
			{
				BoardQueenBugCnt[i,j] = 3;
			}			
		}
	}
	
	/// <summary>
	/// Clears a cobweb by fading the spCobweb child of the flower sprite and records the field in
	/// RemovedWebs with value -1. Assigning by key overwrites an earlier entry for the same field
	/// instead of throwing. It also clears shouldweaveweb and adds SCORE_WEB.
	/// </summary>
	public void AffectWeb (int i, int j)
	{
		if (BoardFields [i,j].Cobweb)
		{
			BoardFields [i,j].Cobweb = false;
			dspFlowers [i,j].transform.Find ("spCobweb").gameObject.GetComponent <DKSprite> ().Fade (1.0f, 0, 0.2f, ENUM.SAEB.SAEB_DESTROY);
			shouldsetfeeders = true;
			shouldweaveweb = false;
			RemovedWebs[new sCoord (i, j)] = new PosValue (i, j, -1);
			AddScore (SCORE_WEB);
		}
	}
	
	/// <summary>
	/// Polls the pop-up buttons. All flags are cleared on every call, so each one is true only for
	/// the call in which the click happened. The checks run in the order close, retry, next, so at
	/// most one flag is set.
	/// </summary>
	private void PULCInput ()
	{
		pulcskipping = pulcclose = pulcretry = pulcnext = false;
		if (lmbpressed)
		{
			if (MPointerInSprite (dspPopUpBtnClose, false))
			{
				pulcclose = true;
				pulcskipping = true;
			}
			else if (MPointerInSprite (dspPopUpBtnArrowRetry, false))
			{
				pulcretry = true;
				pulcskipping = true;
			}
			else if (MPointerInGameButton (dgbPopUpBtnNext, false))
			{
				pulcnext = true;
				pulcskipping = true;
			}
		}
	}
	
	/// <summary>
	/// Clones the blast prefab at pos, applies the material and the particle sorting layer, and
	/// multiplies size, speed and gravity by HILOMULT. With play set, the clone starts and is
	/// destroyed after its duration; otherwise the caller gets a stopped system and must start and
	/// destroy it itself.
	/// </summary>
	public ParticleSystem InstantiateBlast (Material mat, Vector3 pos, bool play = true)
	{
		ParticleSystem part = (ParticleSystem) Instantiate (refParticles_Blast, pos, refParticles_Blast.transform.rotation);
		part.renderer.sharedMaterial = mat;
		part.renderer.sortingLayerID = PARTICLESSORTINGLAYER;
		part.startSize *= HILOMULT;
		part.startSpeed *= HILOMULT;
		part.gravityModifier *= HILOMULT;
		if (play)
		{
			part.Play ();
			Destroy (part.gameObject, part.duration);
		}
		return part;		
	}

	/// <summary>
	/// Works like InstantiateBlast but clones the map blast prefab.
	/// </summary>
	public ParticleSystem InstantiateMapBlast (Material mat, Vector3 pos, bool play = true)
	{
		ParticleSystem part = (ParticleSystem) Instantiate (refParticles_MapBlast, pos, refParticles_MapBlast.transform.rotation);
		part.renderer.sharedMaterial = mat;
		part.renderer.sortingLayerID = PARTICLESSORTINGLAYER;
		part.startSize *= HILOMULT;
		part.startSpeed *= HILOMULT;
		part.gravityModifier *= HILOMULT;
		if (play)
		{
			part.Play ();
			Destroy (part.gameObject, part.duration);
		}
		return part;		
	}
	
	public ParticleSystem InstantiateBlastRadial (Material mat, Vector3 pos, bool play = true)
	{
		// Unlike the other two, this clone is created without a position and then placed through
		// localPosition, with z shifted by -50.
		ParticleSystem part = (ParticleSystem) Instantiate (refParticles_BlastRadial);
		part.renderer.sharedMaterial = mat;
		part.renderer.sortingLayerID = PARTICLESSORTINGLAYER;
		part.transform.localPosition = pos + new Vector3(0,0,-50.0f);
		part.startSize *= HILOMULT;
		part.startSpeed *= HILOMULT;
		part.gravityModifier *= HILOMULT;
		if (play)
		{
			part.Play ();
			Destroy (part.gameObject, part.duration);
		}
		return part;		
	}

	/// <summary>
	/// The level is freed before the main menu is set up, so the menu starts with the level's
	/// sprites already gone.
	/// </summary>
	private void ExitCurrentLevel ()
	{
		FreeCurrentLevel ();
		InitMainMenu ();
	}
	
	/// <summary>
	/// Rebuilds Levels from XML in document order, so the first level element becomes index 0, the
	/// placeholder that SaveLevels writes. For example, 61 level elements give NUMLEVELS 60 and,
	/// with LEVELSPERSTAGE of 10, NUMSTAGES 6. A missing attribute makes its lookup return null,
	/// and a bad number makes Parse throw.
	/// </summary>
	private void LoadLevels ()
	{
		Levels.Clear ();
		NUMSTAGES = 0;
		
		// The file in the persistent storage will always exist
		XmlDocument source = fileManager.loadXMLFile (fileManager.docPath, @"gamedata", "levels", "xml", "plaintext");
		XmlAttributeCollection attrs;
		
		// When the loaded document has no child nodes, the bundled resource is parsed instead,
		// with XmlResolver set to null so that no external entities are fetched. If that resource
		// is also absent, a single empty Level is added and NUMLEVELS is left unchanged.
		if (source.ChildNodes.Count == 0)
		{
			source = new XmlDocument ();
			source.XmlResolver = null;
			TextAsset data = Resources.Load <TextAsset> (@"gamedata/levels");
			if (data != null)
			{
				source.LoadXml (data.text);
			}
			else
			{
				Levels.Add (new Level());
				NUMSTAGES = 0;
				return;
			}
		}
		XmlNodeList levellist = source.GetElementsByTagName ("level");

		foreach (XmlNode level in levellist)
		{
			Level l = new Level();
			XmlNodeList levelcontent = level.ChildNodes;
			foreach (XmlNode levelitem in levelcontent)
			{
				if (levelitem.Name == "incf")
				{
					attrs = levelitem.Attributes;
					for (int i = 0; i < attrs.Count; i++)
					{
						// Each attribute name is one letter followed by a flower id, so f12 marks
						// flower 12 as included; the value is ignored.
						l.IncludeFlowers [int.Parse (attrs [i].Name.Substring (1))] = true;
					}
				}
				else if (levelitem.Name == "s1s")
				{
					l.StarScore[0] = int.Parse (levelitem.InnerText);
				}
				else if (levelitem.Name == "s2s")
				{
					l.StarScore[1] = int.Parse (levelitem.InnerText);
				}
				else if (levelitem.Name == "s3s")
				{
					l.StarScore[2] = int.Parse (levelitem.InnerText);
				}
				else if (levelitem.Name == "moves")
				{
					l.Moves = int.Parse (levelitem.InnerText);					
				}
				else if (levelitem.Name == "goalreqres")
				{
					attrs = levelitem.Attributes;
					for (int i = 0; i < attrs.Count; i++)
					{
						// Attribute names are grr followed by a flower id, so grr7="20" maps
						// flower 7 to 20.
						l.GoalRequireResource [int.Parse (attrs [i].Name.Substring (3))] = int.Parse (attrs [i].Value);
					}
				}
				else if (levelitem.Name == "goalclearjelly")
				{
					// The presence of the element alone sets the goal; its text is ignored.
					l.GoalClearJelly = true;
				}
				else if (levelitem.Name == "goalremovebugs")
				{
					l.GoalRemoveBugs = true;
				}
				else if (levelitem.Name == "mapcoords")
				{
					attrs = levelitem.Attributes;
					l.MapX = float.Parse (attrs ["x"].Value);
					l.MapY = float.Parse (attrs ["y"].Value);
				}
				else if (levelitem.Name == "fields")
				{
					XmlNodeList fieldnodes = levelitem.ChildNodes;
					foreach (XmlNode childnode in fieldnodes)
					{
						// Every field attribute is required. The booleans are parsed from the True
						// or False text that SaveLevels writes.
						if (childnode.Name == "field")
						{
							Field f = new Field ();
							attrs = childnode.Attributes;
							f.I = int.Parse (attrs ["i"].Value);
							f.J = int.Parse (attrs ["j"].Value);
							f.Flower = int.Parse (attrs["fl"].Value);
							f.Spawner = bool.Parse (attrs ["sp"].Value);
							f.SpawnerDist = int.Parse (attrs ["spd"].Value);
							f.FeederDir = int.Parse (attrs ["fd"].Value);
							f.Jelly = int.Parse (attrs["jel"].Value);
							f.Bug = int.Parse (attrs["bug"].Value);
							f.Greenhouse = bool.Parse (attrs["ghs"].Value);
							f.Cobweb = bool.Parse (attrs["web"].Value);
							l.Fields.Add (f);
						}
					}
				}
			}
			Levels.Add (l);
		}
		NUMLEVELS = Levels.Count - 1;
		NUMSTAGES = NUMLEVELS / LEVELSPERSTAGE;
	}
	
	/// <summary>
	/// Writes Levels to gamedata/levels.xml under docPath in the layout LoadLevels reads. A
	/// placeholder level with ID DUMMY comes first, then levels 1 onward with their index as ID.
	/// The incf, goalreqres, goal flag and fields elements are written only when there is something
	/// to put in them.
	/// </summary>
	public void SaveLevels ()
	{
		// Assume defaults order: "ID", "DUMMY"
		string[] attrnames = {"ID"};
		string[] attrvalues = {"DUMMY"};
		string[] fieldattrnames = {"i", "j", "fl", "sp", "spd", "fd", "jel", "bug", "ghs", "web"};
		string[] fieldattrvalues = {string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};

		XmlDocument doc = new XmlDocument ();
		XmlElement rootNode = fileManager.createXMLElement (doc, "levels", string.Empty, null, null);
		doc.AppendChild (rootNode);
		XmlElement el = fileManager.createXMLElement (doc, "level", string.Empty, attrnames, attrvalues);
		rootNode.AppendChild (el);
		for (int i = 1; i < Levels.Count; i++)
		{
			attrvalues [0] = String.Format ("{0}", i);
			el = fileManager.createXMLElement (doc, "level", string.Empty, attrnames, attrvalues);
			
			List <int> flowers = new List <int> ();
			for (int j = 0; j < MAXFLOWERS; j++)
			{
				if (Levels[i].IncludeFlowers[j]) flowers.Add (j);
			}
			if (flowers.Count > 0)
			{
				string[] flwrnames = new string [flowers.Count];
				string[] flwrvals = new string [flowers.Count];
				for (int w = 0; w < flowers.Count; w++)
				{
					// Produces names such as f12 with the value on, which LoadLevels turns back
					// into IncludeFlowers[12].
					flwrnames [w] = "f" + (flowers[w]).ToString ();
					flwrvals [w] = "on";
				}
				el.AppendChild (fileManager.createXMLElement (doc, "incf", string.Empty, flwrnames, flwrvals));
			}
			
			el.AppendChild (fileManager.createXMLElement (doc, "s1s", Levels[i].StarScore[0].ToString(), null, null));
			el.AppendChild (fileManager.createXMLElement (doc, "s2s", Levels[i].StarScore[1].ToString(), null, null));
			el.AppendChild (fileManager.createXMLElement (doc, "s3s", Levels[i].StarScore[2].ToString(), null, null));
			el.AppendChild (fileManager.createXMLElement (doc, "moves", Levels[i].Moves.ToString(), null, null));	
			
			if (Levels[i].GoalRequireResource.Count > 0)
			{
				string[] resnames = new string [Levels[i].GoalRequireResource.Count];
				string[] resvals = new string [Levels[i].GoalRequireResource.Count];
				int u = 0;
				foreach (KeyValuePair <int, int> kvp in Levels [i].GoalRequireResource)
				{
					resnames [u] = "grr" + (kvp.Key).ToString ();
					resvals [u] = (kvp.Value).ToString ();
					u++;
				}
				el.AppendChild (fileManager.createXMLElement (doc, "goalreqres", string.Empty, resnames, resvals));
			}
			
			if (Levels[i].GoalClearJelly)
			{
				el.AppendChild (fileManager.createXMLElement (doc, "goalclearjelly", "on", null, null));
			}
			
			if (Levels[i].GoalRemoveBugs)
			{
				el.AppendChild (fileManager.createXMLElement (doc, "goalremovebugs", "on", null, null));
			}
			
			if (Levels[i].Fields.Count > 0)
			{
				
				XmlElement el2 = fileManager.createXMLElement (doc, "fields", string.Empty, null, null);
				// Fields are written in board order, row by row, whatever their order in the list.
				// Cells for which FindFieldIndInLevel returns a negative index are skipped.
				for (int u = 0; u < BOARDHF; u++)
				{
					for (int v = 0; v < BOARDWF; v++)
					{
						int f = FindFieldIndInLevel (Levels[i], u, v);
						if (f >= 0)
						{
							Field ff = Levels[i].Fields[f];
							fieldattrvalues[0] = (ff.I).ToString ();
							fieldattrvalues[1] = (ff.J).ToString ();
							fieldattrvalues[2] = (ff.Flower).ToString ();
							// bool.ToString gives True or False, and bool.Parse in LoadLevels
							// accepts both.
							fieldattrvalues[3] = (ff.Spawner).ToString ();
							fieldattrvalues[4] = (ff.SpawnerDist).ToString ();
							fieldattrvalues[5] = (ff.FeederDir).ToString ();
							fieldattrvalues[6] = (ff.Jelly).ToString ();
							fieldattrvalues[7] = (ff.Bug).ToString ();
							fieldattrvalues[8] = (ff.Greenhouse).ToString ();
							fieldattrvalues[9] = (ff.Cobweb).ToString ();
							XmlElement el3 = fileManager.createXMLElement (doc, "field", string.Empty, fieldattrnames, fieldattrvalues);
							el2.AppendChild (el3);
						}
					}
				}
				el.AppendChild (el2);
			}			
			rootNode.AppendChild (el);
		}
		doc.Save (fileManager.docPath + @"/gamedata/levels.xml");
	}
	
	/// <summary>
	/// Rebuilds Gardens from XML with the same persistent-then-bundled lookup as LoadLevels. With
	/// no data at all it adds NUMSTAGES + 1 empty gardens, so 6 stages give 7 gardens, and
	/// LoadLevels must have run first.
	/// </summary>
	private void LoadGardens ()
	{
		Gardens.Clear ();
		XmlDocument source = fileManager.loadXMLFile (fileManager.docPath, @"gamedata", "gardens", "xml", "plaintext");
		XmlAttributeCollection attrs;
		
		if (source.ChildNodes.Count == 0)
		{
			source = new XmlDocument ();
			source.XmlResolver = null;
			TextAsset data = Resources.Load <TextAsset> (@"gamedata/gardens");
			if (data != null)
			{
				source.LoadXml (data.text);
			}
			else
			{
				for (int i = 0; i <= NUMSTAGES; i++)
				{
					Gardens.Add (new Garden ());
				}
				return;
			}
		}
		XmlNodeList gardenlist = source.GetElementsByTagName ("garden");
		
		foreach (XmlNode garden in gardenlist)
		{
			Garden g = new Garden ();
			attrs = garden.Attributes;
			// icy and cloudy are optional; a missing or empty attribute leaves the Garden default.
			if (attrs ["icy"] != null)
			{
				if (attrs ["icy"].Value != string.Empty)
				{
					g.icy = bool.Parse (attrs ["icy"].Value);
				}
			}
			if (attrs ["cloudy"] != null)
			{
				if (attrs ["cloudy"].Value != string.Empty)
				{
					g.cloudy = bool.Parse (attrs ["cloudy"].Value);
				}
			}
			XmlNodeList gardencontent = garden.ChildNodes;
			foreach (XmlNode gardenitem in gardencontent)
			{
				if (gardenitem.Name == "mapcoords")
				{
					attrs = gardenitem.Attributes;
					g.MapX = float.Parse (attrs ["x"].Value);
					g.MapY = float.Parse (attrs ["y"].Value);
				}
				else if (gardenitem.Name == "req")
				{
					// Each req element sets one cell of both ReqFld and ReqFlw at (i, j), and a
					// later element for the same cell overwrites it.
					attrs = gardenitem.Attributes;
					int i = int.Parse (attrs ["i"].Value);
					int j = int.Parse (attrs ["j"].Value);
					int fld = int.Parse (attrs ["fld"].Value);
					int flw = int.Parse (attrs ["flw"].Value);
					g.ReqFld [i, j] = fld;
					g.ReqFlw [i, j] = flw;
				}
			}
			Gardens.Add (g);
		}
	}
	
}
