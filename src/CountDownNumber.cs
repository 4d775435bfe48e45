/*
 * Animates the DKNumber on the same object. In game time it grows by scalespeed per second, fades
 * over its last 0.2 s, and is destroyed at one second.
 */
using UnityEngine;

public class CountDownNumber : MonoBehaviour 
{
	private float scalespeed = 3;

	private DKNumber num;
	private float time;
	private float scale;
	private int phase;

	private void Start()
	{
		num = GetComponent<DKNumber>();
	}

	private void Update()
	{
		float dt = GameController.Instance.dt;

		if (phase==0)
		{
			time += dt;
			if (time>=1)
			{
				num.Destroy();
				++phase;
				return;
			}
			else if (time>0.8f)
			{
				// Between 0.8 and 1 s the alpha runs from 1 down to 0; for example, time 0.9 gives
				// 0.1 / 0.2 = 0.5.
				var t = Mathf.Abs(time-1);
				num.SetAlpha(t / 0.2f);
			}
			scale += scalespeed * dt;
			num.SetScale(GameController.SCALEONE * scale);
		}
	}
}
