/*
 * Base component for special board effects: Init stores the board cell, the flower kind and the
 * controller, and Start finds the DKSprite and resets phase to 0 for a subclass Update to drive.
 */
using UnityEngine;

public class SpecialFlower: MonoBehaviour
{
    protected int i;
    protected int j;
    protected int flower;
    protected int phase;
    protected float gptimer;

    protected GameController GC; 
    public DKSprite sprite;
    public bool finished;

    public void Init(int fi, int fj, int flw)
    {
        i = fi;
        j = fj;
        flower = flw;
        GC = GameController.Instance;
    }

    void Start()
    {
        sprite = GetComponent<DKSprite>();
        phase = 0;
    }
}
