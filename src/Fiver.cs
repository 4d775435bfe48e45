/*
 * Runs a special flower's effect in three phases driven by Update. It sends a zap sprite with
 * attached lattice particles from its own cell to every board cell whose flower colour matches its
 * own. It clears each target flower as that zap finishes, and sets finished once no zaps remain.
 * It then waits for the game controller to drop it from SpecialsActive before destroying itself.
 * tozap maps each zap back to its target cell.
 */
using UnityEngine;
using System.Collections.Generic;

public class Fiver : SpecialFlower {
    private int dstflwcolor;
    private Vector3 src, dst, poteg, potegnorm;
    private float rot;
    private float scaley;
    private List<DKSprite> zaps = new List<DKSprite>();
    private List<DKSprite> killlist = new List<DKSprite>();
    private Dictionary<DKSprite, GameController.sCoord> tozap = new Dictionary<DKSprite, GameController.sCoord>();

    void Update() {
        if (phase == 0) {
            src = GC.BoardCor2FlwPos(i, j);
            for (int ii = 0; ii < GC.BOARDHF; ++ii) {
                for (int jj = 0; jj < GC.BOARDWF; ++jj) {
                    // Negative flower codes are skipped, so only cells holding a flower are
                    // compared by colour.
                    if (GC.FieldExists(ii, jj) && GC.BoardFields[ii, jj].Flower >= 0) {
                        dstflwcolor = GC.FlowerColor(GC.BoardFields[ii, jj].Flower);
                        if (flower == dstflwcolor) {
                            dst = GC.BoardCor2FlwPos(ii, jj);
                            DKSprite spr = SM.CreateSpriteFromAtlas("Black", GC.alInterface, GC.AnchorBoard.transform);
                            spr.Disable();
                            poteg = dst - src;
                            // Flight time is 0.15 s per field height of distance, so 3 field
                            // heights take 0.45 s.
                            float tfull = poteg.magnitude / GC.FIELDH * 0.15f;
                            spr.Move(src, dst, tfull, ENUM.SAEB.SAEB_STOP);
                            // Scaling from one to one changes nothing and acts as a timer, keeping
                            // the zap busy 0.8 s after it arrives.
                            spr.Scale(Vector3.one, Vector3.one, tfull + 0.8f, ENUM.SAEB.SAEB_STOP);
                            zaps.Add(spr);
                            tozap[spr] = new GameController.sCoord(ii, jj);
                            ParticleSystem par = (ParticleSystem)Instantiate(GC.refParticles_BlastLattice_Fiver);
                            par.renderer.sharedMaterial = GC.matParticles_Lattice[flower];
                            par.renderer.sortingLayerID = 9;
                            // Parented to the zap so the particles travel with it.
                            par.transform.parent = spr.transform;
                            par.transform.localScale = Vector3.one;
                            par.transform.localPosition = Vector3.zero;
                            par.startSize *= GameController.HILOMULT * 0.5f;
                            par.startSpeed = GameController.HILOMULT * 20f;
                            par.startDelay = 0f;
                            par.Play();
                        }
                    }
                }
            }
            phase++;
        } else if (phase == 1) {
            if (zaps.Count > 0) {
                foreach (DKSprite s in zaps) {
                    // Finished zaps are gathered first because zaps cannot be changed while
                    // foreach walks it.
                    if (!s.m_Moving && !s.m_Scaling) {
                        killlist.Add(s);
                    }
                }
                foreach (DKSprite s in killlist) {
                    GC.DestroyFlower(tozap[s].i, tozap[s].j, GC.SPF_BASE, true);
                    zaps.Remove(s);
                    SM.DestroySprite(s);
                }
                killlist.Clear();
            } else {
                // With no zaps left, including when no cell matched, the effect is marked
                // finished.
                tozap.Clear();
                finished = true;
                phase++;
            }
        } else if (phase == 2) {
            // The object stays alive until it no longer appears in GC.SpecialsActive.
            if (!GC.SpecialsActive.Contains(this)) {
                Destroy(gameObject);
            }
        }
    }
}
