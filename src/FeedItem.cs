using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One flower on its way into an empty field while the board is fed: from src to dst along path,
/// dist being the destination's distance from its spawner.
/// </summary>
public class FeedItem
{
	public GameController.sCoord src;
	public GameController.sCoord dst;
	public int dist;
	public int flower;
	public float spawnery;
	public Vector3 curdir;
	public Stack<Vector3> path;

	public FeedItem(GameController.sCoord src, GameController.sCoord dst, int dist)
	{
		this.src = src;
		this.dst = dst;
		this.dist = dist;
		flower = -1;
		spawnery = float.MaxValue;
	}
}
