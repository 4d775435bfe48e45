/*
 * Drives the board's creatures and flower moves between player turns: bug fly-in and fly-out
 * animations, bugs of value 3 and 4 that spawn new bugs, a spider that walks the board to weave
 * cobwebs, idle flower blinks, the power-up pointer, and flowers sliding into emptied fields.
 * HandleQueenBugs and HandleSpider are phase machines meant to be called repeatedly; they keep
 * their step in queenbugphase and spiderphase, return false while work or animation is pending,
 * and return true once finished. The spider's route comes from FindPath, which fills the shared
 * spiderpath stack that the walking phases pop one field at a time, and scSpider is moved to the
 * route's end before the sprite gets there. CheckCutOff first refreshes BoardCutOffPressure
 * through CalcCutOffPressure. It then turns each chosen move into a FeedItem whose board value is
 * set at once while its sprite starts at the source.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class GameController : MonoBehaviour {

  /// <summary>
  /// Brings the bug sprite at (i, j) in from off the board over 1.6 s. The start has a random first
  /// coordinate in -6..6, because Range's integer upper bound is exclusive, and a second coordinate
  /// of -2 when j &gt;= 4, else 10.
  /// </summary>
  private void BugFlyIn(int i, int j) {
    float scaletime = 1.6f;

    Vector3 srcpos, dstpos;
    if (j >= 4) {
      srcpos = BoardCor2FlwPos(UnityEngine.Random.Range(-6, 7), -2);
    } else {
      srcpos = BoardCor2FlwPos(UnityEngine.Random.Range(-6, 7), 10);
    }
    dstpos = BoardCor2FlwPos(i, j);
    dspBugs[i, j].Enable();
    dspBugs[i, j].Move(srcpos, dstpos, scaletime, ENUM.SAEB.SAEB_STOP);
    // The two scale steps are only queued here and start with ScaleListExecute, each taking half
    // the flight time: up to twice SCALEONE, then back to SCALEONE.
    dspBugs[i, j].ScaleListAdd(SCALEONE * 2.0f, scaletime * 0.5f);
    dspBugs[i, j].ScaleListAdd(SCALEONE * 1.0f, scaletime * 0.5f);
    dspBugs[i, j].ScaleListExecute(ENUM.SAEB.SAEB_STOP);
    // wings anim
    DKSprite spWings = SM.CreateSpriteFromAtlas("BugWings0", alBugs, dspBugs[i, j].transform, 1, 0.0f, 0.0f);
    spWings.name = string.Format("spWings[{0},{1}]", i, j);
    spWings.Animate("BugWings", 1, 0, 5, 0.24f, ENUM.SAEB.SAEB_LOOP);
    // The wings are a child of the bug sprite, so they follow its flight. Their
    // SCALEONE-to-SCALEONE tween does not change their size; it lasts 1.92 s (1.2 × 1.6),
    // outlasting the flight, and carries the SAEB_DESTROY ending.
    spWings.Scale(SCALEONE, SCALEONE, scaletime * 1.2f, ENUM.SAEB.SAEB_DESTROY);
  }

  /// <summary>
  /// Mirrors BugFlyIn over 1.0 s. The board sprite is only disabled, while a fresh bug sprite and a
  /// wings sprite, both parented to AnchorBoard, fly from (i, j) to a random off-board point and
  /// grow to double size over 1.1 s.
  /// </summary>
  private void BugFlyOut(int i, int j) {
    sfx.Play((int)ENUM.SFX.SFX_BUGSFLY, false, sfxvol, true);

    float scaletime = 1.0f;

    Vector3 srcpos, dstpos;
    // Same side rule as BugFlyIn: j >= 4 leaves toward second coordinate -2, otherwise toward 10.
    if (j >= 4) {
      dstpos = BoardCor2FlwPos(UnityEngine.Random.Range(-6, 7), -2);
    } else {
      dstpos = BoardCor2FlwPos(UnityEngine.Random.Range(-6, 7), 10);
    }
    srcpos = BoardCor2FlwPos(i, j);
    dspBugs[i, j].Disable();
    // The sprite name is built from the field's current Bug value, so that value must still be set
    // here; it is zeroed only at the end. HandleQueenBugs lowers value 4 to 3 before calling, so
    // such a bug leaves as Bug3.
    DKSprite dspFlyOut = SM.CreateSpriteFromAtlas(string.Format("Bug{0}", BoardFields[i, j].Bug), alBugs, AnchorBoard.transform, 1, 0.0f, 0.0f);
    dspFlyOut.Move(srcpos, dstpos, scaletime, ENUM.SAEB.SAEB_STOP);
    dspFlyOut.Scale(SCALEONE * 1.0f, SCALEONE * 2.0f, scaletime * 1.1f, ENUM.SAEB.SAEB_DESTROY);
    DKSprite spWings = SM.CreateSpriteFromAtlas("BugWings0", alBugs, AnchorBoard.transform, 1, 0.0f, 0.0f);
    spWings.name = string.Format("spWings[{0},{1}]", i, j);
    spWings.Move(srcpos, dstpos, scaletime, ENUM.SAEB.SAEB_STOP);
    spWings.Animate("BugWings", 1, 0, 5, 0.24f, ENUM.SAEB.SAEB_LOOP);
    spWings.Scale(SCALEONE * 1.0f, SCALEONE * 2.0f, scaletime * 1.1f, ENUM.SAEB.SAEB_DESTROY);
    // Draws the bug in front of its wings sprite, which was created after it.
    alBugs.BringToFront(dspFlyOut);
    // Clearing the value last means BugCount and the board scans stop counting this bug only after
    // its sprites exist.
    BoardFields[i, j].Bug = 0;
  }

/// <summary>
/// Phase 0 sorts the bugs into values 3 and 4 and all others. If only 3/4 bugs remain, they all fly
/// out for SCORE_BUG_QUEEN each; otherwise each may spawn a value-1 bug next to it. Phase 1 waits
/// for alBugs to stop moving, and phase 999 keeps returning true.
/// </summary>
private bool HandleQueenBugs() {
	if (queenbugphase == 0) {
	  List<PosValue> flyerslist = new List<PosValue>();
	  // Counts every bug whose value is positive but not 3 or 4.
	  int creatorscount = 0;
      for (int i = 0; i < BOARDHF; i++) {
		for (int j = 0; j < BOARDWF; j++) {
	  	  if (FieldExists(i, j)) {
	  	    if (BoardFields[i, j].Bug > 0) {
		      if (BoardFields[i, j].Bug == 3) {
		  	    flyerslist.Add(new PosValue(i, j, 3));
		      } else if (BoardFields[i, j].Bug == 4) {
		  	    flyerslist.Add(new PosValue(i, j, 4));
		      } else {
		  	    creatorscount++;
		      }
	  	    }
	      }
		}
      }
      if (flyerslist.Count > 0) {
        // When no other bug is on the board, every 3/4 bug flies out in this one call.
        if (creatorscount == 0) {
	      foreach (PosValue pv in flyerslist) {
		    if (pv.m_value == 4) {
		  	  // A value-4 bug is first lowered to 3 and loses child 0 of its sprite, the same step
		  	  // as its regular change to 3 further down.
		  	  BoardFields[pv.i, pv.j].Bug = 3;
              SM.DestroySprite(dspBugs[pv.i, pv.j].transform.GetChild(0).gameObject.GetComponent<DKSprite>());
		    }
		    BugFlyOut(pv.i, pv.j);
		    AddScore(SCORE_BUG_QUEEN);
		  }
		  flyerslist.Clear();
          // The flyswatter power-up button fades out and disables only if no cobweb remains
          // either.
          if (WebCount() == 0) {
		  	dspInterfaceDownPowerUp[(int)ENUM.POWERUP.PUP_FLYSWATTER].Fade(1.0f, 0.0f, 0.5f, ENUM.SAEB.SAEB_DISABLE);
	      }
		  // Returns true with queenbugphase still 0, so the next call rescans the board.
		  return true;
        } else {
		  // birthgiven records whether any bug in this pass spawned, and it decides the phase
		  // after the loop.
		  bool birthgiven = false;
		  int dir, ii, jj;
		  foreach (PosValue pv in flyerslist) {
		    // BoardQueenBugCnt is a countdown per queen. A queen acts only on the turn it reaches
		    // 0, and a birth sets it back to 2, so a queen gives birth at most every other turn.
		    if (BoardQueenBugCnt[pv.i, pv.j] > 0) {
				BoardQueenBugCnt[pv.i, pv.j]--;
		    }
		    if (pv.m_value == 3 && BoardQueenBugCnt[pv.i, pv.j] == 0 && !somebugsremoved) {
		      // The four directions are drawn at random without repeats.
		      List<int> dirs = new List<int>();
		      for (int idirs = 0; idirs < 4; idirs++) {
		        dirs.Add(idirs);
		      }
		      for (int idirs = 0; idirs < 4; idirs++) {
		        // Example: with dirs {0,1,2,3}, a roll that picks 2 tries direction 2 and leaves
		        // {0,1,3}. The loop stops at the first usable neighbour, so at most one bug is
		        // born per spawning bug.
		        dir = dirs[UnityEngine.Random.Range(0, dirs.Count)];
		        dirs.Remove(dir);
		        ii = pv.i + DIRCORDELTA[dir, 0];
		        jj = pv.j + DIRCORDELTA[dir, 1];
		        // A target must exist, hold no bug, carry a regular-set flower, and have neither a
		        // greenhouse nor a cobweb.
		        if (FieldExists(ii, jj) && BoardFields[ii, jj].Bug == 0 && FlowerSet(BoardFields[ii, jj].Flower) == FLOWERSET_REGULAR && !BoardFields[ii, jj].Greenhouse && !BoardFields[ii, jj].Cobweb) {
		          sfx.Play((int)ENUM.SFX.SFX_BUGBORN, false, sfxvol, true);
		          BoardFields[ii, jj].Bug = 1;
		          // The slot may still hold a disabled sprite from an earlier bug; that sprite is
		          // re-enabled and reused rather than created anew.
		          if (dspBugs[ii, jj] == null) {
                    dspBugs[ii, jj] = SM.CreateSpriteFromAtlas("Bug1", alBugs, AnchorBoard.transform, 1, 0.0f, 0.0f);
		          } else {
                    dspBugs[ii, jj].Enable();
                    dspBugs[ii, jj].SetSprite("Bug1");
                  }
                  dspBugs[ii, jj].name = string.Format("spBugs[{0},{1}]", ii, jj);
		          // The newborn grows from scale 0 while sliding from the parent's field over 0.5
		          // s; phase 1 waits for this movement.
		          dspBugs[ii, jj].Move(BoardCor2FlwPos(pv.i, pv.j), BoardCor2FlwPos(ii, jj), 0.5f, ENUM.SAEB.SAEB_STOP);
		          dspBugs[ii, jj].Scale(SCALEONE * 0.0f, SCALEONE * 1.0f, 0.5f, ENUM.SAEB.SAEB_STOP);
		          birthgiven = true;
		          break;
		        }
  		      }
		      if (birthgiven) {
		        BoardQueenBugCnt[pv.i, pv.j] = 2;
		      }
		    } else if (pv.m_value == 4 && BoardQueenBugCnt[pv.i, pv.j] == 0) {
	          // A value-4 bug whose count reached 0 becomes value 3 with the Bug3 sprite and loses
	          // child 0 of its sprite. With its count set to 1, the next call decrements it to 0,
	          // and it may spawn on that same call.
	          BoardFields[pv.i, pv.j].Bug = 3;
	          dspBugs[pv.i, pv.j].SetSprite("Bug3");
              SM.DestroySprite(dspBugs[pv.i, pv.j].transform.GetChild(0).gameObject.GetComponent<DKSprite>());
  		      BoardQueenBugCnt[pv.i, pv.j] = 1;
		    }
	      }
  		  // After a spawn, later calls wait in phase 1 for the movement; without one, the step is
  		  // finished now.
  		  if (birthgiven) {
		    queenbugphase++;
		  } else {
		    queenbugphase = 999;
  			return true;
  		  }
        }
	  } else {
        // Without 3/4 bugs, the flyswatter button goes away only if the board has no bugs and no
        // cobwebs.
        if (creatorscount == 0 && WebCount() == 0) {
		  dspInterfaceDownPowerUp[(int)ENUM.POWERUP.PUP_FLYSWATTER].Fade(1.0f, 0.0f, 0.5f, ENUM.SAEB.SAEB_DISABLE);
	    }
	    return true;
      }
	} else if (queenbugphase == 1) {
	  // Finishes only once no sprite of the bug atlas is still moving, including the newborn
	  // slides.
	  if (!alBugs.HasMovingSprites()) {
	    queenbugphase = 999;
	    return true;
	  }
	} else if (queenbugphase == 999) {
	  return true;
	}
	// Reached from phase 0 after a spawn and from phase 1 while sprites still move.
	return false;
  }

/// <summary>
/// Phase 0 decides what to do. Phases 10–12 walk to a free field and weave a cobweb there, 20–21
/// walk to the nearest cobweb, 50–51 leave the board once no cobweb is left, and 999 is done. Each
/// walking phase pops one spiderpath step and starts a 0.2 s move, then the next phase waits until
/// the sprite stops and steps back.
/// </summary>
private bool HandleSpider() {
  if (spiderphase == 0) {
    // A negative i marks that no spider is on the board; phase 51 sets (-1, -1) when the spider
    // leaves.
    if (scSpider.i < 0) {
      spiderphase = 999;
      return true;
    }
    List<PosValue> webslist = new List<PosValue>();
    for (int i = 0; i < BOARDHF; i++) {
      for (int j = 0; j < BOARDWF; j++) {
        if (FieldExists(i, j) && BoardFields[i, j].Cobweb) {
          // Each cobweb is stored with its Manhattan distance to the spider; for example, spider
          // (2,3) and web (5,1) give 3 + 2 = 5.
          webslist.Add(new PosValue(i, j, Mathf.Abs(scSpider.i - i) + Mathf.Abs(scSpider.j - j)));
        }
      }
    }
    if (webslist.Count == 0) {
      spiderphase = 50; // flyaway
      if (BugCount() == 0) {
        dspInterfaceDownPowerUp[(int)ENUM.POWERUP.PUP_FLYSWATTER].Fade(1.0f, 0.0f, 0.5f, ENUM.SAEB.SAEB_DISABLE);
      }
      // Returns false, so the caller keeps calling and the next call starts the fly-away.
      return false;
    }
    if (!BoardFields[scSpider.i, scSpider.j].Cobweb) { // there is no web, run nearest web
      // After sorting with CmpPosValueByValA, entry 0 becomes the target. FindPath fills
      // spiderpath, and scSpider already points at the target while the sprite is still walking.
      webslist.Sort(CmpPosValueByValA);
      FindPath(scSpider, new sCoord(webslist[0].i, webslist[0].j));
      scSpider = new sCoord(webslist[0].i, webslist[0].j);
      dspSpider.Animate("SpiderWalk", 2, 0, 13, 0.56f, ENUM.SAEB.SAEB_LOOP);
      spiderphase = 20;
    } else {
      if (shouldweaveweb) { // the flower is eaten and web was not planted yet pick random empty field
        spiderphase = 10;
      } else {
        spiderphase = 999;
        return true;
      }
    }
  } else if (spiderphase == 10) { // run to a random nearest empty field
    bool exists = false;
    sCoord scsp = new sCoord(-1, -1);
    // Candidates are existing fields with no cobweb, greenhouse, bug or spawner whose flower is
    // regular or absent (Flower < 0). Only those at the smallest Manhattan distance are kept, and
    // one is picked at random. The spider stands on a cobweb here, so the nearest candidate is at
    // least one step away.
    int minsteps = 1000;
    List<PosValue> webtargets = new List<PosValue>();
    for (int i = 0; i < BOARDHF; i++) {
      for (int j = 0; j < BOARDWF; j++) {
        if (FieldExists(i, j)) {
          Field field = BoardFields[i, j];
          if (!field.Cobweb && !field.Greenhouse && field.Bug == 0 && !field.Spawner
		  && (FlowerSet(field.Flower) == FLOWERSET_REGULAR || field.Flower < 0)) {
		    int steps = Mathf.Abs(scSpider.i - i) + Mathf.Abs(scSpider.j - j);
		    webtargets.Add(new PosValue(i, j, steps));
		    exists = true;
		    if (steps < minsteps) {
			  minsteps = steps;
		    }
		  }
        }
      }
    }
    if (exists) {
      foreach (PosValue pv in webtargets) {
        if (pv.m_value > minsteps) {
          // killlistpv is a shared scratch list, cleared right after use so its entries do not
          // carry into later calls.
          killlistpv.Add(pv);
        }
      }
      foreach (PosValue pv in killlistpv) {
      webtargets.Remove(pv);
      }
      killlistpv.Clear();
      // With one target, Range(0, 1) would also give 0, so both branches pick evenly among the
      // nearest targets.
      if (webtargets.Count == 1) {
				scsp = new sCoord(webtargets[0].i, webtargets[0].j);
			} else {
				int rnd = UnityEngine.Random.Range(0, webtargets.Count);
				scsp = new sCoord(webtargets[rnd].i, webtargets[rnd].j);
			}
      FindPath(scSpider, scsp);
      scSpider = scsp;
      dspSpider.Animate("SpiderWalk", 2, 0, 13, 0.56f, ENUM.SAEB.SAEB_LOOP);
      spiderphase++;
    } else {
      // With no free field anywhere, the spider stays put and the step ends without a web.
      spiderphase = 999;
      return true;
    }
  } else if (spiderphase == 11) {
    // Once the path is used up, the spider sits on its target. The field becomes a cobweb with
    // flower value -1, a cobweb sprite fades in as a child of the flower sprite, the flower sprite
    // fades to disabled, and SetFeeders runs after the board change.
    if (spiderpath.Count == 0) {
      dspSpider.StopAnim();
      BoardFields[scSpider.i, scSpider.j].Cobweb = true;
      BoardFields[scSpider.i, scSpider.j].Flower = -1;
      dspCobwebs[scSpider.i, scSpider.j] = SM.CreateSpriteFromAtlas("Cobweb", alFlowers, dspFlowers[scSpider.i, scSpider.j].transform, 1, 0.0f, 0.0f);
      dspCobwebs[scSpider.i, scSpider.j].Fade(0.0f, 1.0f, 0.2f, ENUM.SAEB.SAEB_STOP);
      dspFlowers[scSpider.i, scSpider.j].Fade(1.0f, 0.0f, 0.2f, ENUM.SAEB.SAEB_DISABLE);
      SetFeeders();
      spiderphase = 999;
      return true;
    } else {
      PosValue pv = spiderpath.Pop();
      // The rotation is the step's direction code times -90: code 0 gives 0°, 1 gives -90°, 2
      // gives -180° and 3 gives -270°.
      dspSpider.SetRotation(pv.m_value * -90);
      dspSpider.Move(dspSpider.transform.localPosition, BoardCor2FlwPos(pv.i, pv.j), 0.2f, ENUM.SAEB.SAEB_STOP);
      spiderphase++;
    }
  } else if (spiderphase == 12) {
    // Goes back to phase 11 only after the 0.2 s move finishes, so the steps never overlap.
    if (!dspSpider.m_Moving) {
      spiderphase--;
    }
  } else if (spiderphase == 20) { // walk to web
    if (spiderpath.Count == 0) {
      dspSpider.StopAnim();
      // At the web, the spider goes on to weave only when shouldweaveweb is set.
      if (shouldweaveweb) {
        spiderphase = 10;
      } else {
        spiderphase = 999;
        return true;
      }
    } else {
      PosValue pv = spiderpath.Pop();
      dspSpider.SetRotation(pv.m_value * -90);
      dspSpider.Move(dspSpider.transform.localPosition, BoardCor2FlwPos(pv.i, pv.j), 0.2f, ENUM.SAEB.SAEB_STOP);
      spiderphase++;
    }
  } else if (spiderphase == 21) {
    if (!dspSpider.m_Moving) {
      spiderphase--;
    }
  } else if (spiderphase == 50) {
    dspSpider.Animate("SpiderWalk", 2, 0, 13, 0.56f, ENUM.SAEB.SAEB_LOOP);
    // Leaves along its current first coordinate toward second coordinate -1 or BOARDWF, timed by
    // the fields to cross: from j = 2 it takes (2 + 1) × 0.2 = 0.6 s, while the other side takes
    // 0.3 s per field. The rotations match CalcDirFromMovement: a falling j is code 3, giving
    // -270°, and a rising j is code 1, giving -90°.
    if (scSpider.j <= 4) { // top half
      dspSpider.Move(dspSpider.transform.localPosition, BoardCor2FlwPos(scSpider.i, -1), (scSpider.j + 1) * 0.2f, ENUM.SAEB.SAEB_DISABLE);
      dspSpider.SetRotation(-270.0f);
      spiderphase++;
    } else { // bottom half
      dspSpider.Move(dspSpider.transform.localPosition, BoardCor2FlwPos(scSpider.i, BOARDWF), (BOARDWF - scSpider.j) * 0.3f, ENUM.SAEB.SAEB_DISABLE);
      dspSpider.SetRotation(-90.0f);
      spiderphase++;
    }
  } else if (spiderphase == 51) {
    if (!dspSpider.m_Moving) {
      dspSpider.StopAnim();
      // Clearing scSpider makes every later phase 0 finish at once.
      scSpider = new sCoord(-1, -1);
      AddScore(SCORE_SPIDER);
      spiderphase = 999;
      return true;
    }
    float ms;
    // While leaving, the alpha falls linearly with the distance ms that the sprite's x has moved
    // past the x of an edge column, reaching 0 at one FIELDW beyond it.
    ms = BoardCor2FlwPos(scSpider.i, 0).x - dspSpider.transform.localPosition.x;
    if (ms > 0) {
      dspSpider.SetAlpha(1.0f - (ms / FIELDW));
    } else {
      ms = dspSpider.transform.localPosition.x - BoardCor2FlwPos(scSpider.i, BOARDWF - 1).x;
      if (ms > 0) {
        dspSpider.SetAlpha(1.0f - (ms / FIELDW));
      }
    }
  } else if (spiderphase == 999) {
    return true;
  }
  // Any phase still in progress returns false.
  return false;
}

/// <summary>
/// Counts facestimer down by dt. Each time it runs out, the timer restarts at FACESTIME and one
/// random flower plays a short blink overlay. With maxfaces 1 and maxfacepack 5, up to five random
/// fields are tried, and the first existing, visible, regular-set flower not already in faces wins;
/// if all five miss, no flower blinks that period.
/// </summary>
private void HandleFaces() {
  int maxfacepack = 5;
  int maxfaces = 1;
  facestimer -= dt;
  if (facestimer <= 0.0f) {
    facestimer = FACESTIME;
    // faces is rebuilt every period, keyed by flower kind with the field as the value.
    faces = new Dictionary<int, sCoord>();
    for (int i = 0; i < maxfaces; i++) {
      for (int j = 0; j < maxfacepack; j++) {
        int ii = UnityEngine.Random.Range(0, BOARDHF);
        int jj = UnityEngine.Random.Range(0, BOARDWF);
        if (BoardFieldExists[ii, jj] && dspFlowers[ii, jj].isEnabled() && !faces.ContainsValue(new sCoord(ii, jj))) {
          int knd = BoardFields[ii, jj].Flower;
          int flowerset = FlowerSet(knd);
          if (flowerset == FLOWERSET_REGULAR) {
            faces[knd] = new sCoord(ii, jj);
            DKSprite dspFlowerBlink = SM.CreateSpriteFromAtlas(string.Format("Flower{0:d2}Blink0", knd), alFlowers, dspFlowers[ii, jj].transform, 1, 0.0f, 0.0f);
            // The overlay is a child of the flower sprite, and its animation is set to
            // SAEB_DESTROY at its end.
            dspFlowerBlink.Animate(string.Format("Flower{0:d2}Blink", knd), 1, 0, 2, 0.12f, ENUM.SAEB.SAEB_DESTROY);
            break;
          }
        }
      }
    }
  }
}

/// <summary>
/// Runs an A* search over the 4-neighbour grid, where every existing field costs 1 and the
/// heuristic is the Manhattan distance, which never overestimates on this grid, so any route found
/// is a shortest one. Bugs, webs and flowers do not block the way. On success it replaces
/// spiderpath and returns true; if dst cannot be reached, it returns false and leaves spiderpath as
/// it was.
/// </summary>
private bool FindPath(sCoord src, sCoord dst) {
  List<sCoord> closedset = new List<sCoord>();
  List<sCoord> openset = new List<sCoord>();
  Dictionary<sCoord, sCoord> came_from = new Dictionary<sCoord, sCoord>();
  Dictionary<sCoord, int> g_score = new Dictionary<sCoord, int>();
  Dictionary<sCoord, int> f_score = new Dictionary<sCoord, int>();

  openset.Add(src);
  g_score[src] = 0;
  f_score[src] = 0 + HeuristicCostEstimate(src, dst);

  while (openset.Count > 0) {
    // A linear scan finds the open field with the lowest f_score; the strict < keeps the earlier
    // entry on ties.
    sCoord current = openset.Aggregate(openset[0], (min, next) => f_score[next] < f_score[min] ? next : min, sc => sc);

    if (current == dst) {
      spiderpath.Clear();
      // Walks back through came_from and pushes every field after src, so the top of the stack is
      // the first step. Example: for src (2,2) and dst (2,4), it pushes (2,4) with code 1, then
      // (2,3) with code 1, so popping yields (2,3) first; src itself is never pushed.
      while (came_from[current] != src) {
        spiderpath.Push(new PosValue(current.i, current.j, CalcDirFromMovement(came_from[current], current)));
        current = came_from[current];
      }
      spiderpath.Push(new PosValue(current.i, current.j, CalcDirFromMovement(came_from[current], current)));
      return true;
    }

    openset.Remove(current);
    closedset.Add(current);

    List<sCoord> fl = new List<sCoord>();
    // Neighbours come in the order i-1, j+1, i+1, j-1, and FieldExists filters out those off the
    // board.
    fl.Add(new sCoord(current.i - 1, current.j));
    fl.Add(new sCoord(current.i, current.j + 1));
    fl.Add(new sCoord(current.i + 1, current.j));
    fl.Add(new sCoord(current.i, current.j - 1));

    foreach (sCoord neighbor in fl) {
      if (FieldExists(neighbor.i, neighbor.j)) {

        if (closedset.Contains(neighbor)) {
          continue;
        }

        int tentative_g_score = g_score[current] + 1;

        // A neighbour not yet open is always taken; an open one is updated only when this route is
        // shorter.
        if (!openset.Contains(neighbor) || tentative_g_score < g_score[neighbor]) {
          came_from[neighbor] = current;
          g_score[neighbor] = tentative_g_score;
          f_score[neighbor] = tentative_g_score + HeuristicCostEstimate(neighbor, dst);

          if (!openset.Contains(neighbor)) {
            openset.Add(neighbor);
          }
        }
      }
    }
  }
  return false;
}

private int HeuristicCostEstimate(sCoord src, sCoord dst) {
  return Mathf.Abs(src.i - dst.i) + Mathf.Abs(src.j - dst.j);
}

/// <summary>
/// Gives the code for a single step: 0 when i falls, 2 when i rises, 3 when j falls, and 1
/// otherwise. i is checked first, so a step that changed both would report only its i part.
/// </summary>
private int CalcDirFromMovement(sCoord src, sCoord dst) {
  if (dst.i < src.i) { // left
    return 0;
  } else if (dst.i > src.i) { // right
    return 2;
  } else if (dst.j < src.j) { // down
    return 3;
  } else { // up
    return 1;
  }
}

/// <summary>
/// Counts bugs of any positive value on existing fields.
/// </summary>
private int BugCount() {
  int bugcount = 0;
  for (int i = 0; i < BOARDHF; i++) {
    for (int j = 0; j < BOARDWF; j++) {
      if (FieldExists(i, j) && BoardFields[i, j].Bug > 0) {
        bugcount++;
      }
    }
  }
  return bugcount;
}

/// <summary>
/// Counts cobwebs on existing fields.
/// </summary>
private int WebCount() {
  int webscount = 0;
  for (int i = 0; i < BOARDHF; i++) {
    for (int j = 0; j < BOARDWF; j++) {
      if (FieldExists(i, j) && BoardFields[i, j].Cobweb) {
        webscount++;
      }
    }
  }
  return webscount;
}

  /// <summary>
  /// Places the field markers and the bouncing pointer for the power-up aimed at scPowerUpTarget.
  /// For the shears, markers 0–8 cover the 9 fields of the target's row or column, chosen by
  /// shearshorizontal, with the missing fields at either end hidden; any other power-up only moves
  /// marker 0 onto the target.
  /// </summary>
  private void SetPowerUpPointer() {
    if (activepowerup == (int)ENUM.POWERUP.PUP_SHEARS) { // shear
      // minspfm ends at the first existing index and maxspfm at the last. Example: if fields exist
      // at 2..6, they end at 2 and 6, and markers 0, 1, 7 and 8 are disabled, while gaps between
      // them stay enabled. If no field exists in the line, they end at 9 and -1, and every marker
      // is hidden.
      int minspfm = 0;
      int maxspfm = 8;
      if (shearshorizontal) {
        for (int i = 0; i < 9; i++) {
          if (FieldExists(scPowerUpTarget.i, i)) {
            break;
          }
          minspfm++;
        }
        for (int i = 8; i >= 0; i--) {
          if (FieldExists(scPowerUpTarget.i, i)) {
            break;
          }
          maxspfm--;
        }
        for (int i = 0; i < 9; i++) {
          if (i < minspfm || i > maxspfm) {
            dspPowerUpFieldMarker[i].Disable();
          } else {
            dspPowerUpFieldMarker[i].Enable();
            dspPowerUpFieldMarker[i].SetPosVec(BoardCor2FlwPos(scPowerUpTarget.i, i));
          }
        }
        // The pointer becomes a child of the marker at the target's index, so it sits and moves
        // with that marker.
        dspPowerUpPointer.transform.parent = dspPowerUpFieldMarker[scPowerUpTarget.j].transform;
        dspPowerUpPointer.SetMasterScale(SCALEONE);
      } else {
        for (int i = 0; i < 9; i++) {
          if (FieldExists(i, scPowerUpTarget.j)) {
            break;
          }
          minspfm++;
        }
        for (int i = 8; i >= 0; i--) {
          if (FieldExists(i, scPowerUpTarget.j)) {
            break;
          }
          maxspfm--;
        }
        for (int i = 0; i < 9; i++) {
          if (i < minspfm || i > maxspfm) {
            dspPowerUpFieldMarker[i].Disable();
          } else {
            dspPowerUpFieldMarker[i].Enable();
            dspPowerUpFieldMarker[i].SetPosVec(BoardCor2FlwPos(i, scPowerUpTarget.j));
          }
        }
        dspPowerUpPointer.transform.parent = dspPowerUpFieldMarker[scPowerUpTarget.i].transform;
        dspPowerUpPointer.SetMasterScale(SCALEONE);
      }
    } else { // others
      dspPowerUpFieldMarker[0].SetPosVec(BoardCor2FlwPos(scPowerUpTarget.i, scPowerUpTarget.j));
    }
    // The pointer faces one of two ways by target half and bounces in ping-pong over 0.3 s between
    // offsets FIELDW and FIELDW + 10 × HILOMULT, negated for the bottom half.
    if (scPowerUpTarget.j <= 4) { // top half
      dspPowerUpPointer.SetRotation(180.0f);
      dspPowerUpPointer.Move(new Vector3(FIELDW, 0), new Vector3(FIELDW + 10 * HILOMULT, 0), 0.3f, ENUM.SAEB.SAEB_PINGPONG);
    } else { // bottom half
      dspPowerUpPointer.SetRotation(0.0f);
      dspPowerUpPointer.Move(new Vector3(-FIELDW, 0), new Vector3(-FIELDW - 10 * HILOMULT, 0), 0.3f, ENUM.SAEB.SAEB_PINGPONG);
    }
  }

  /// <summary>
  /// Picks flowers to slide into empty cut-off fields and queues them as FeedItems. The first
  /// choice is the empty field with the highest pressure reachable along its run in directions 1
  /// and 3. If no pressure exists, each row's column 4 is filled from the side with more flowers,
  /// or flowers beside it slide inward. Returns true, and sets feedingcutoff, when a pressure
  /// source was found or any move was queued.
  /// </summary>
  private bool CheckCutOff() {
    bool lclcutoff = false;
    int srcpress = 0;
    int mdsresult = -1;
    int mdsresultdist = 0;
    sCoord mdsresultsc = new sCoord(-1, -1);
    sCoord mdsresultsd = new sCoord(-1, -1);
    CalcCutOffPressure();
    // Rows are scanned from the highest i down. Because every comparison is strict, the field
    // found first wins ties, so higher i wins when pressure and distance are equal.
    for (int i = BOARDHF - 1; i >= 0; i--) {
      for (int j = 0; j < BOARDWF; j++) {
        if (BoardCutOffFieldExists[i, j] && BoardFields[i, j].Flower < 0) {
          // The field's own pressure is the starting best at distance 0. A neighbour replaces it
          // only with more pressure, or with equal pressure at a smaller column distance, which
          // cannot beat 0; so lclmds stays 0 when the field itself is best.
          int lclsrcpress = BoardCutOffPressure[i, j];
          int lclmds = 0;
          int lclj = j;
          int lcldist = 0;
          int curi = i, curj = j;
          int dltj;
          int idir = 1;
          // Walks in direction 1 while the fields exist and belong to the cut-off area, then does
          // the same in direction 3.
          while (true) {
            curi += DIRCORDELTA[idir, 0];
            curj += DIRCORDELTA[idir, 1];
            if (FieldExists(curi, curj)) {
              if (BoardCutOffFieldExists[curi, curj]) {
                dltj = Mathf.Abs(j - curj);
                if (BoardCutOffPressure[curi, curj] > lclsrcpress || (BoardCutOffPressure[curi, curj] == lclsrcpress && dltj < lcldist)) {
                  lclsrcpress = BoardCutOffPressure[curi, curj];
                  lclmds = idir;
                  lclj = curj;
                  lcldist = dltj;
                }
              } else {
                break;
              }
            } else {
              break;
            }
          }
          curi = i;
          curj = j;
          idir = 3;
          while (true) {
            curi += DIRCORDELTA[idir, 0];
            curj += DIRCORDELTA[idir, 1];
            if (FieldExists(curi, curj)) {
              if (BoardCutOffFieldExists[curi, curj]) {
                dltj = Mathf.Abs(j - curj);
                if (BoardCutOffPressure[curi, curj] > lclsrcpress || (BoardCutOffPressure[curi, curj] == lclsrcpress && dltj < lcldist)) {
                  lclsrcpress = BoardCutOffPressure[curi, curj];
                  lclmds = idir;
                  lclj = curj;
                  lcldist = dltj;
                }
              } else {
                break;
              }
            } else {
              break;
            }
          }
          // Only fields with a positive best pressure compete, and across fields the same rule
          // applies: higher pressure first, then smaller distance.
          if (lclsrcpress > 0) {
            if (lclsrcpress > srcpress || (lclsrcpress == srcpress && lcldist < mdsresultdist)) {
              srcpress = lclsrcpress;
              mdsresult = lclmds;
              mdsresultsc = new sCoord(i, lclj);
              mdsresultsd = new sCoord(i, j);
              mdsresultdist = lcldist;
            }
          }
        }
      }
    }
    // srcpress of 0 means no empty cut-off field has flowers feeding it.
    if (srcpress > 0) {
      lclcutoff = true;
      // The source is in the empty field's own column. Every empty cut-off field in that column,
      // from row mdsresultsc.i toward row 0, takes the first flower met walking direction 0 inside
      // the cut-off area. Nothing is added where that walk leaves the area first.
      if (mdsresult == 0 || mdsresultdist == 0) {
        int srcj = mdsresultsc.j;
        for (int dsti = mdsresultsc.i; dsti >= 0; dsti--) {
          if (BoardCutOffFieldExists[dsti, srcj] && BoardFields[dsti, srcj].Flower < 0) {
            int curi = dsti, curj = srcj;
            int idir = 0;
            bool dstexists = false;
            while (true) {
              curi += DIRCORDELTA[idir, 0];
              curj += DIRCORDELTA[idir, 1];
              if (FieldExists(curi, curj)) {
                if (BoardCutOffFieldExists[curi, curj]) {
                  if (BoardFields[curi, curj].Flower >= 0) {
                    dstexists = true;
                    break;
                  }
                } else {
                  break;
                }
              } else {
                break;
              }
            }
            if (dstexists) {
              lclcutoff = true;
              AddFeedItem(curi, curj, dsti, srcj, true);
            }
          }
        }
      } else {
        // The source is beside the field: walk from the empty field in the winning direction until
        // the first field that holds a flower, then feed that flower into the empty field.
        int dsti = mdsresultsd.i;
        int dstj = mdsresultsd.j;
        int curi = dsti;
        int curj = dstj;
        bool lstfnd = false;
        while (!lstfnd) {
          curi += DIRCORDELTA[mdsresult, 0];
          curj += DIRCORDELTA[mdsresult, 1];
          if (BoardFields[curi, curj].Flower >= 0) {
            AddFeedItem(curi, curj, dsti, dstj, true);
            lstfnd = true;
          }
        }
      }
    } else {
      // With no pressure anywhere, each row is filled toward column 4.
      for (int i = BOARDHF - 1; i >= 0; i--) {
        bool okflag = false;
        if (BoardCutOffFieldExists[i, 4]) {
          if (BoardFields[i, 4].Flower < 0) {
            // cnt1 counts flowers in direction 3 and cnt2 in direction 1, within the row's cut-off
            // run starting from column 4.
            int cnt1 = 0, cnt2 = 0;
            int curi = i;
            int curj = 4;
            int dir_lclj = 3;
            bool endcountthis = false;
            while (!endcountthis) { // count adjacents
              curj += DIRCORDELTA[dir_lclj, 1];
              if (FieldExists(curi, curj) && BoardCutOffFieldExists[curi, curj]) {
                if (BoardFields[curi, curj].Flower >= 0) {
                  cnt1++;
                }
              } else {
                endcountthis = true;
              }
            }
            curj = 4;
            dir_lclj = 1;
            endcountthis = false;
            while (!endcountthis) { // count adjacents
              curj += DIRCORDELTA[dir_lclj, 1];
              if (FieldExists(curi, curj) && BoardCutOffFieldExists[curi, curj]) {
                if (BoardFields[curi, curj].Flower >= 0) {
                  cnt2++;
                }
              } else {
                endcountthis = true;
              }
            }
            if (cnt1 > 0 || cnt2 > 0) {
              // The side with more flowers supplies the move, and ties go to direction 3. That
              // side holds at least one flower in the run, so the marking walk always stops at the
              // nearest one.
              dir_lclj = 3;
              if (cnt1 < cnt2) {
                dir_lclj = 1;
              }
              curj = 4;
              endcountthis = false;
              while (!endcountthis) { // mark
                curj += DIRCORDELTA[dir_lclj, 1];
                if (FieldExists(curi, curj) && BoardCutOffFieldExists[curi, curj] && BoardFields[curi, curj].Flower >= 0) {
                  AddFeedItem(curi, curj, i, 4, true);
                  lclcutoff = true;
                  okflag = true;
                  endcountthis = true;
                }
              }
            }
          }
        }
        // Otherwise, for distances 1 to 4 on each side of column 4, the first flower from distance
        // 2 on slides toward the middle into the farthest empty field of the gap next to it.
        // Example: for a flower at column 1 with columns 2 and 3 empty, it goes to 3. If column 3
        // holds a flower, it goes to 2. If column 2 holds one, nothing moves and the search goes
        // on. A side stops at the first field outside the cut-off area or after one move.
        if (!okflag) {
          int curj;
          bool ok1 = false, ok2 = false;
          for (int dist = 1; dist <= 4; dist++) { // two tests
            if (!ok1) {
              curj = 4 - dist;
              if (FieldExists(i, curj) && BoardCutOffFieldExists[i, curj]) {
                if (dist > 1 && BoardFields[i, curj].Flower >= 0) {
                  int dstj = -1;
                  for (int j = curj + 1; j < 4; j++) {
                    if (BoardFields[i, j].Flower < 0) {
                      dstj = j;
                    } else {
                      break;
                    }
                  }
                  if (dstj >= 0) {
                    AddFeedItem(i, curj, i, dstj, true);
                    lclcutoff = true;
                    ok1 = true;
                  }
                }
              } else {
                ok1 = true;
              }
            }
            if (!ok2) {
              curj = 4 + dist;
              if (FieldExists(i, curj) && BoardCutOffFieldExists[i, curj]) {
                if (dist > 1 && BoardFields[i, curj].Flower >= 0) {
                  int dstj = -1;
                  for (int j = curj - 1; j > 4; j--) {
                    if (BoardFields[i, j].Flower < 0) {
                      dstj = j;
                    } else {
                      break;
                    }
                  }
                  if (dstj >= 0) {
                    AddFeedItem(i, curj, i, dstj, true);
                    lclcutoff = true;
                    ok2 = true;
                  }
                }
              } else {
                ok2 = true;
              }
            }
            if (ok1 && ok2) {
              break;
            }
          }
        }
      }
    }
    // For every FeedItem in Feeds, the path stack holds the source on top of the destination. The
    // destination takes the flower value at once, and its sprite is placed at the source position,
    // with curdir set to the unit vector toward the destination.
    foreach (FeedItem fi in Feeds) {
      fi.path = new Stack<Vector3>();
      fi.path.Push(BoardCor2FlwPos(fi.dst.i, fi.dst.j));
      fi.path.Push(BoardCor2FlwPos(fi.src.i, fi.src.j));
      int i = fi.dst.i, j = fi.dst.j;
      BoardFields[i, j].Flower = fi.flower;
      dspFlowers[i, j].Enable();
      dspFlowers[i, j].SetSprite(string.Format("Flower{0:d2}", fi.flower));
      dspFlowers[i, j].SetPosVec(fi.path.Pop());
      // Peek leaves the destination on the stack after the source has been popped.
      fi.curdir = fi.path.Peek() - dspFlowers[i, j].transform.localPosition;
      fi.curdir.Normalize();
    }
    if (lclcutoff) {
      feedingcutoff = true;
    }
    return lclcutoff;
  }

  /// <summary>
  /// The pressure of a cut-off field is the number of consecutive flower-bearing cut-off fields
  /// directly above it, at lower i. Rows run from i = 0 so the row above is always done first.
  /// Example: flowers at rows 0, 1 and 2 with row 3 empty in one column give 0, 1, 2, 3. Fields
  /// outside the cut-off area keep their old value, and the shown code never reads it.
  /// </summary>
  private void CalcCutOffPressure() { // flows from top to bottom
    for (int i = 0; i < BOARDHF; i++) { // top-bottom
      for (int j = 0; j < BOARDWF; j++) { // left-right
        if (BoardCutOffFieldExists[i, j]) {
          int num = 0;
          if (i > 0 && BoardCutOffFieldExists[i - 1, j] && BoardFields[i - 1, j].Flower >= 0) {
            num += BoardCutOffPressure[i - 1, j] + 1;
          }
          BoardCutOffPressure[i, j] = num;
        }
      }
    }
  }
}
