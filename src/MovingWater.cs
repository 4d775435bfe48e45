using UnityEngine;

/// <summary>
/// A matched water flower travelling from its field (scsrc) to the field the water gathers on;
/// at the end it leaves MovingWaters and is destroyed.
/// </summary>
public class MovingWater : MonoBehaviour
{
	public GameController.sCoord scsrc;
	public GameController.sCoord scdst;
	private DKSprite m_sprite;

	public void Init(GameController.sCoord src, GameController.sCoord dst, int flower)
	{
		GameController GC = GameController.Instance;
		scsrc = src;
		scdst = dst;
		m_sprite = SM.CreateSpriteFromAtlas(string.Format("Flower{0:d2}", flower), GC.alFlowers, GC.AnchorBoard.transform, 1);
		m_sprite.Move(GC.BoardCor2FlwPos(src.i, src.j), GC.BoardCor2FlwPos(dst.i, dst.j), 0.25f);
	}

	void Update()
	{
		if (!m_sprite.m_Moving)
		{
			GameController.Instance.MovingWaters.Remove(this);
			SM.DestroySprite(m_sprite);
			Destroy(gameObject);
		}
	}
}
