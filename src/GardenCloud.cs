using UnityEngine;

/// <summary>
/// A cloud resting over a GARDENCLOUDH by GARDENCLOUDW block of garden fields from (m_i, m_j).
/// Once swiped away (m_phase 0) it destroys its sprite when that stops moving and fading.
/// </summary>
public class GardenCloud : MonoBehaviour
{
	public int m_i;
	public int m_j;
	public int m_phase;
	public Vector3 m_pos;
	public DKSprite m_sprite;

	public void Init(int i, int j, DKSprite sprite)
	{
		GameController GC = GameController.Instance;
		m_i = i;
		m_j = j;
		m_sprite = sprite;
		m_pos = GC.GardenBoardCor2FldPos(i, j) + new Vector3(-GC.GARDENFIELDW / 2, GC.GARDENFIELDH / 2);
		m_sprite.SetPosVec(m_pos);
		m_sprite.Fade(0f, 1f, 0.3f);
		m_phase = 1;
	}

	void Update()
	{
		if (m_phase == 0 && !m_sprite.m_Moving && !m_sprite.m_Fading)
		{
			m_phase = -1;
			SM.DestroySprite(m_sprite);
		}
	}
}
