using UnityEngine;

/// <summary>
/// A die whose faces come up in proportion to their weights: face i with weights[i] / sum.
/// </summary>
public class LoadedDie
{
	private int[] m_weights;
	private int m_sum;

	public LoadedDie(int[] weights)
	{
		m_weights = weights;
		m_sum = 0;
		foreach (int w in weights)
			m_sum += w;
	}

	public int NextValue()
	{
		int roll = Random.Range(0, m_sum);
		for (int i = 0; i < m_weights.Length; i++)
		{
			if (roll < m_weights[i])
				return i;
			roll -= m_weights[i];
		}
		return m_weights.Length - 1;
	}
}
