using UnityEngine;

/// <summary>
/// A flower flying into the basket power-up along a Hermite curve from p0 to p1 with tangents t0
/// and t1; fract is the part of the curve done.
/// </summary>
public class BasketFlower
{
	public Vector3 p0;
	public Vector3 p1;
	public Vector3 t0;
	public Vector3 t1;
	public float fract;
	public float fractspeed;
	public DKSprite sprite;

	public BasketFlower(Vector3 src, Vector3 dst, Vector3 t0, Vector3 t1, float fractspeed, DKSprite sprite)
	{
		p0 = src;
		p1 = dst;
		this.t0 = t0;
		this.t1 = t1;
		fract = 0f;
		this.fractspeed = fractspeed;
		this.sprite = sprite;
	}
}
