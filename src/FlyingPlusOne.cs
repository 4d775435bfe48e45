using UnityEngine;

/// <summary>
/// A "+1" of the plus-one power-up flying from the power-up button to the goal flower at (i, j).
/// </summary>
public struct FlyingPlusOne
{
	public int i;
	public int j;
	public Vector3 src;
	public Vector3 dst;
	public Vector3 velocity;
	public DKSprite sprite;
	public bool done;

	public FlyingPlusOne(int i, int j, Vector3 src, Vector3 dst, Vector3 velocity, DKSprite sprite)
	{
		this.i = i;
		this.j = j;
		this.src = src;
		this.dst = dst;
		this.velocity = velocity;
		this.sprite = sprite;
		done = false;
	}
}
