using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A game started through the host, played by typed commands, with a fresh data folder.</summary>
public class Play
{
	public readonly GameHost Host;
	public readonly string Data;

	public Play(string data = null, int width = 768, int height = 1024, int seed = 1)
	{
		Data = data ?? Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Host = new GameHost(width, height, seed, Data);
	}

	public Play Do(params string[] commands)
	{
		foreach (string c in commands)
		{
			string output = Host.Run(c);
			Assert.False(output.StartsWith("no sprite") || output.StartsWith("unknown"), c + ": " + output);
		}
		return this;
	}

	public List<string[]> Screen() { return Host.Screen().Select(l => l.Split(' ')).ToList(); }

	/// <summary>The shown sprites (alpha above 0, on screen) whose object name starts so.</summary>
	public List<string[]> Shown(string prefix)
	{
		return Screen().Where(w => w[0].StartsWith(prefix) && float.Parse(w[4]) > 0
			&& float.Parse(w[2]) >= 0 && float.Parse(w[2]) <= UnityEngine.Screen.width
			&& float.Parse(w[3]) >= 0 && float.Parse(w[3]) <= UnityEngine.Screen.height).ToList();
	}

	public bool IsShown(string name) { return Shown(name).Any(w => w[0] == name); }

	/// <summary>A GameController field, read as the game holds it.</summary>
	public T Get<T>(string field)
	{
		return (T)typeof(GameController).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(Host.GC);
	}

	public string State { get { return Get<GameController.GS>("gs") + "/" + Get<GameController.SS>("ss"); } }

	/// <summary>Taps board field (i, j).</summary>
	public Play TapField(int i, int j)
	{
		UnityEngine.Vector3 p = GameHost.ToScreen(Host.GC.AnchorBoard.transform.position + Host.GC.BoardCor2FlwPos(i, j));
		return Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y));
	}

	public string SaveFile { get { return File.ReadAllText(Path.Combine(Data, "gamedata", "save.xml")); } }
}
