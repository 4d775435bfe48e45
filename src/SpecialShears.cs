/*
 * Runs a shears effect as a phase machine. Phase 0 picks the direction from the flower kind and
 * spawns the shears sprite. Phases 1 and 2 clear one board cell per tick while the sprite moves.
 * Phase 3 waits until the controller no longer lists this object in SpecialsActive, then destroys
 * it.
 */
using UnityEngine;

public class SpecialShears: SpecialFlower
{
    bool horizontal;
    int curcor;
    Vector3 src;
    Vector3 dst;
    DKSprite dspShears;
    float time;

    void Update()
    {
        if (phase == 0)
        {
            // Flower kind 0 sweeps vertically, and any other value sweeps horizontally.
            if (flower == 0)
              horizontal = false;
            else
              horizontal = true;
            src = GC.BoardCor2FlwPos(i,j);
            // A horizontal sweep runs along row i toward column 8, and a vertical one along column
            // j toward row 0.
            if (horizontal) 
              dst = GC.BoardCor2FlwPos(i,8);
            else
              dst = GC.BoardCor2FlwPos(0,j);
            dspShears = SM.CreateSpriteFromAtlas("PowerUp1",GC.alInterface,GC.AnchorBoard.transform,1);
            dspShears.SetPosVec(src);
            if (horizontal)
            {
              // curcor is the next cell to clear: columns from 0 upward, or rows from 8 downward.
              curcor = 0;
              dspShears.SetRotation(-90f);
            }
            else
              curcor = 8;
            // A short delay before the first cell is cleared.
            gptimer = 0.1f;
            phase++;
        }
        else
        if (phase == 1)
        {
            gptimer -= GC.dt;
            if (gptimer <= 0f)
            {
                if (horizontal)
                {
                    if (GC.FieldExists(i,curcor)) GC.DestroyFlower(i,curcor,GC.SPF_BASE,true);
                    curcor++;
                }
                else 
                {
                    if (GC.FieldExists(curcor,j)) GC.DestroyFlower(curcor,j,GC.SPF_BASE,true);
                    curcor--;
                }
                float len = 1f;
                // A one-second move with ticks of 1/8 s clears about one of the nine cells per
                // tick, and the last cell is handled when the move ends.
                time = len / 8f;
                dspShears.Move(src,dst,len,ENUM.SAEB.SAEB_STOP);
                gptimer = time;
                phase++ ;
            }
        }
        else
        if (phase == 2)
        {
            // Writes the timing values to the controller's text element on every frame of this
            // phase.
            GC.guiText.text = string.Format("time: {0:f2}\ngptimer: {1:f2}\ncurcor: {2}",time,gptimer,curcor);
            // While the move lasts, one cell is cleared per interval; once m_Moving turns false,
            // the cell at curcor is cleared, the sprite is freed and the effect reports finished.
            if (dspShears.m_Moving)
            {
                gptimer -= GC.dt;
                if (gptimer <= 0f)
                {
                    gptimer = time;
                    if (horizontal)
                    {
                        if (GC.FieldExists(i,curcor)) GC.DestroyFlower(i,curcor,GC.SPF_BASE,true);
                        curcor++;
                    }
                    else 
                    {
                        if (GC.FieldExists(curcor,j)) GC.DestroyFlower(curcor,j,GC.SPF_BASE,true);
                        curcor--;
                    }
                }
            }
             else
            {
              if (horizontal)
              {
                if (GC.FieldExists(i,curcor))
                    GC.DestroyFlower(i,curcor,GC.SPF_BASE,true);
              }
              else
              {
                if (GC.FieldExists(curcor,j)) 
                {
                  GC.dspFlowers[curcor,j].Disable();
                  GC.DestroyFlower(curcor,j,GC.SPF_BASE,true);
                }
              }
              SM.DestroySprite(dspShears);
              dspShears = null;
              // finished tells the controller the effect is done; the object itself is destroyed
              // only after the controller drops it from SpecialsActive.
              finished = true;
              phase++;
            }
        }
        else
        if (phase == 3)
        {
          if (!GC.SpecialsActive.Contains(this))
            Destroy(gameObject);
        }
    }
}
