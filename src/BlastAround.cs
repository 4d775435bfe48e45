/*
 * SpecialFlower subclass whose Update branches on the inherited phase, values zero to three.
 */
using UnityEngine;

public class BlastAround : SpecialFlower
{
	private ParticleSystem ps;

	private void Update()
	{
		if (phase==0)
		{

		}
		else if (phase==1)
		{

		}
		else if (phase==2)
		{

		}
		else if (phase==3)
		{

		}
	}
}
