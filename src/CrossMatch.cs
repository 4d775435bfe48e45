/*
 * Sends up to four particle streams out from a source cell, one for each enabled direction, and
 * raises the plus counters on the cells they pass. Setup creates the particles and the timing.
 * Update then goes through its phases: phase 0 starts the particles and phase 1 moves them. Phase
 * 1 also steps one cell further each plustime and retires any direction that leaves the board.
 * Phase 2 waits out the particle lifetime, then destroys the particles and this object. The
 * usingdir flags are shared between Setup and Update and are cleared as directions end.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrossMatch : SpecialFlower 
{
	private ParticleSystem[] ps = new ParticleSystem[4];
	private GameController.sCoord scsrc;
	private bool[] usingdir;
	private float psspeed;
	private float plustimer;
	private float plustime;
	private int dist;

	/// <summary>
	/// Must run before the first Update, which reads usingdir and ps. usedir is kept by reference,
	/// so when Update clears finished directions the caller's array changes too.
	/// </summary>
	public void Setup(GameController.sCoord src,bool[] usedir) 
	{
		scsrc = src;
		usingdir = usedir;
		for (int i=0;i<4;++i) 
		{
			if (usingdir[i]) 
			{
				ps[i] = (ParticleSystem)Instantiate(GC.refParticles_CrossMatch);

				// Sorting Layer→Order in Layerの降順でソートされて描画される
				ps[i].renderer.sortingLayerID = 9;

				ps[i].transform.parent = GC.AnchorBoard.transform;
				ps[i].transform.localScale = Vector3.one;
				ps[i].transform.localPosition = GC.dspFlowers[scsrc.i,scsrc.j].transform.localPosition + new Vector3(0,0,-50);
				ps[i].startSize *= GameController.HILOMULT;
				ps[i].startSpeed *= GameController.HILOMULT;
			}
		}
		psspeed = 1000 * GameController.HILOMULT;
		// Sets the time for a stream to travel one field width, that is, one cell step. For
		// example, FIELDW 100 and HILOMULT 1 give 100 / 1000 = 0.1 s.
		plustime = GameController.Instance.FIELDW / psspeed;
		plustimer = plustime;

		phase = 0;
	}

	// Update is called once per frame
	void Update() 
	{
		if (phase==0) 
		{
			for (int i=0;i<4;++i) 
			{
				if (usingdir[i])
				{
					ps[i].Play();
				}
			}
			++phase;
		}
		else if (phase==1) 
		{
			for (int i=0;i<4;++i) 
			{
				if (usingdir[i]) 
				{
					// Each DIRCORDELTA row is (row step, column step). A column step moves along
					// +x, while a row step moves along -y, so a larger row index moves the
					// particle down on screen.
					ps[i].transform.localPosition += new Vector3(GC.DIRCORDELTA[i,1] * psspeed,- GC.DIRCORDELTA[i,0] * psspeed) * GC.dt;
				}
			}

			plustimer -= GC.dt;
			if (plustimer<=0) 
			{
				plustimer = plustime;
				++dist;
				for (int i=0;i<4;++i)
				{
					if (usingdir[i]) 
					{
						// dist counts cells out from the source, so the first tick reaches the
						// direct neighbour.
						int ti = scsrc.i + dist *GC.DIRCORDELTA[i,0];
						int tj = scsrc.j + dist *GC.DIRCORDELTA[i,1];
						if (GC.FieldExists(ti,tj) && GC.FlowerSet(GC.BoardFields[ti,tj].Flower)==GameController.FLOWERSET_REGULAR
						    && GC.GoalRequiredResources.ContainsKey(GC.BoardFields[ti,tj].Flower)) {
							GC.BoardPlusValues[ti,tj]++;
							// Capped at 8; the sprite name uses value + 1, and the names stop at
							// Digit_Plus_9.
							if (GC.BoardPlusValues[ti,tj]>8)
							{
								GC.BoardPlusValues[ti,tj] = 8;
							}
							GC.dspPluses[ti,tj].Enable();
							GC.dspPluses[ti,tj].SetSprite("Digit_Plus_"+(GC.BoardPlusValues[ti,tj]+1));
							GC.BoardPlusAffected[ti,tj] = true;
						}

						// Looks one cell ahead and ends the direction only when that next cell is
						// outside BOARDHF by BOARDWF. The last in-range cell is therefore still
						// processed.
						ti += GC.DIRCORDELTA[i,0];
						tj += GC.DIRCORDELTA[i,1];
						if (ti<0 || ti>=GC.BOARDHF || tj<0 || tj>=GC.BOARDWF) 
						{
							usingdir[i] = false;
							ps[i].Stop();
						}
					}
				}
			}

			bool end = true;
			for (int i=0;i<4;++i) 
			{
				if (usingdir[i])
				{
					end = false;
					break;
				}
			}
			if (end) 
			{
				GC.SpecialsActive.Remove(this);
				// Delays destruction by one start lifetime of the prefab, so particles already
				// emitted can run out before their systems are removed.
				gptimer = GC.refParticles_CrossMatch.startLifetime;
				++phase;
			}
		}
		else if (phase==2) 
		{
			gptimer -= GC.dt;
			if (gptimer<=0) 
			{
				for (int i=0;i<4;++i)
				{
					if (ps[i]!=null) 
					{
						Destroy(ps[i].gameObject);
						ps[i] = null;
					}
				}

				Destroy(this.gameObject);
				++phase;
			}
		}
	}
}
