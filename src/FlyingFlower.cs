/*
 * Animates a collected flower flying from its board cell to a counter and applies its result on
 * arrival. Init converts the flower code, picks the target point in AnchorBoard space and creates
 * the sprite. Update then waits out the delay and moves the sprite towards the target while fading
 * it. On arrival it lowers the required-resource goal, adds the score and removes itself from
 * GC.FlyingFlowers. It leaves GC.FlyingFlowersWaiting when its delay ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlyingFlower : MonoBehaviour {
    private float ALPHADISTSQR = 100f * 100f;
    private const float ALPHADIST = 100f;
    private GameController GC;
    public DKSprite sprite;
    int phase = -1;

    bool req;
    int flw;
    int amt;
    int score;
    float timer;

    Vector3 src;
    Vector3 dst;

    public void Init(int i, int j, int flower, bool required, int amount, int points, float delay) {
        GC = GameController.Instance;
        flw = flower;
        req = required;
        amt = amount;
        score = points;
        timer = delay;
        // Codes 7, 11 and 15 count toward goal slots 6, 8 and 12, and 11 and 15 count as one unit
        // whatever amount was passed. The sprite still uses the unconverted code.
        if (flower == 7) {
            flw = 6;
        } else if (flower == 11) {
            flw = 8;
            amt = 1;
        } else if (flower == 15) {
            flw = 12;
            amt = 1;
        }
        src = GC.BoardCor2FlwPos(i, j);
        if (req) {
            // Moves the goal counter's local position into AnchorBoard space by adding the
            // interface offsets and subtracting the board anchor's.
            dst = GC.AnchorTL.transform.localPosition - GC.AnchorBoard.transform.localPosition + GC.dspReqRes[flw].transform.localPosition + GC.dspInterfaceUpBoard.transform.localPosition;
        } else {
            dst = GC.AnchorTL.transform.localPosition - GC.AnchorBoard.transform.localPosition + new Vector3(675, -45, 0) * GameController.HILOMULT;
        }
        sprite = SM.CreateSpriteFromAtlas("Flower" + string.Format("{0:d2}", flower), GC.alInterface, GC.AnchorBoard.transform);
        sprite.name = "spFlyingFlower [" + i + "," + j + "]";
        sprite.SetPosVec(src);
        if (req) {
            if (flower == 11 || flower == 15) {
                sprite.Scale(Vector3.one, Vector3.one * 0.8f, 0.2f, ENUM.SAEB.SAEB_PINGPONG1);
            }
        }
        phase = 0;
    }

    void Update() {
        if (phase == 0) {
            // The delay only counts down once any pulse started in Init has finished.
            if (!sprite.m_Scaling) {
                timer -= GC.dt;
                if (timer <= 0) {
                    GC.FlyingFlowersWaiting.Remove(this);
                    sprite.Scale(sprite.transform.localScale, Vector3.one * 0.5f, 0.5f, ENUM.SAEB.SAEB_STOP);
                    phase++;
                }
            }
        } else if (phase == 1) {
            // Lerping a fixed fraction of the remaining distance each frame slows the sprite as it
            // nears the target.
            sprite.SetPosVec(Vector3.Lerp(sprite.transform.localPosition, dst, GC.dt*5));
            Vector3 poteg = dst - sprite.transform.localPosition;
            float potsqr = poteg.sqrMagnitude;
            // Within 100 units the alpha follows the squared distance, floored at 0.25: 80 units
            // gives 0.64, and 50 or less gives 0.25.
            if (potsqr < ALPHADISTSQR) {
                float alph = potsqr / ALPHADISTSQR;
                if (alph < 0.25f) alph = 0.25f;
                sprite.SetAlpha(alph);
            }
            // This compares the squared distance with 82, so arrival means being under about 9.06
            // units away.
            if (potsqr < ALPHADIST * 0.82f) {
                phase++;
            }
        } else if (phase == 2) {
            SM.DestroySprite(sprite);
            sprite = null;
            if (req) {
                int oldvalue = GC.nReqRes[flw].Value;
                GC.GoalRequiredResources[flw] -= amt;
                if (GC.GoalRequiredResources[flw] < 0) GC.GoalRequiredResources[flw] = 0;
                GC.nReqRes[flw].Value = GC.GoalRequiredResources[flw];
                // The sound plays only when this arrival brings the counter to zero, not when it
                // was already zero.
                if (GC.nReqRes[flw].Value == 0 && oldvalue != 0)
                    GC.sfx.Play((int)ENUM.SFX.SFX_REQRESCOLLECTED, false, GC.sfxvol, true);
            }
            GC.AddScore(score);
            GC.FlyingFlowers.Remove(this);
            Destroy(this.gameObject);
            // Phase 3 matches no branch, so Update does nothing more.
            phase++;
        }
    }
}
