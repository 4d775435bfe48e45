using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Textures by resource path, loaded once and counted: Get adds a reference, Release drops one,
/// and Purge forgets the textures nobody holds.
/// </summary>
public static class TexturesContainer
{
	private static Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
	private static Dictionary<string, int> RefCnt = new Dictionary<string, int>();

	public static Texture2D Get(string path)
	{
		Texture2D tex;
		if (!Textures.TryGetValue(path, out tex))
		{
			tex = Resources.Load<Texture2D>(path);
			if (tex == null)
				return null;
			Textures[path] = tex;
			RefCnt[path] = 0;
		}
		RefCnt[path]++;
		return tex;
	}

	public static void Release(string path)
	{
		if (RefCnt.ContainsKey(path))
			RefCnt[path]--;
	}

	public static void Purge()
	{
		List<string> killlist = new List<string>();
		foreach (var pair in RefCnt)
			if (pair.Value <= 0)
				killlist.Add(pair.Key);
		foreach (var path in killlist)
		{
			Textures.Remove(path);
			RefCnt.Remove(path);
		}
	}
}
