using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One level as levels.xml gives it: moves, star scores, the flowers it spawns, its goals, its map
/// place and its fields.
/// </summary>
public class Level
{
	public List<Field> Fields = new List<Field>();
	public bool GoalClearJelly = false;
	public bool GoalRemoveBugs = false;
	public Dictionary<int, int> GoalRequireResource = new Dictionary<int, int>();
	public bool[] IncludeFlowers = new bool[GameController.Instance.MAXFLOWERS];
	public float MapX;
	public float MapY;
	public int Moves;
	public int[] StarScore = new int[3];
}
