using UnityEngine;

/// <summary>
/// One garden round as gardens.xml gives it: the plan (field and flower per garden field), its map
/// place, and whether ice or clouds come.
/// </summary>
public class Garden
{
	public int[,] ReqFld = new int[GameController.Instance.GARDENHF, GameController.Instance.GARDENWF];
	public int[,] ReqFlw = new int[GameController.Instance.GARDENHF, GameController.Instance.GARDENWF];
	public float MapX;
	public float MapY;
	public bool icy = false;
	public bool cloudy = false;
}
