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

	/// <summary>Runs frames until the condition holds (fails after max seconds).</summary>
	public Play Until(Func<Play, bool> condition, float max = 30f)
	{
		for (float t = 0; !condition(this); t += 0.1f)
		{
			Assert.True(t < max, "timed out in " + State + " phase " + Get<int>("phase"));
			Do("wait 0.1");
		}
		return this;
	}

	public Play UntilState(string state, float max = 30f) { return Until(p => p.State == state, max); }

	public Play UntilShown(string name, float max = 30f) { return Until(p => p.IsShown(name), max); }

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

	public int Phase { get { return Get<int>("phase"); } }

	public bool Idle { get { return State == "GS_PLAYING/SS_PLAYING_NORMAL" && Phase == 1 && Get<bool>("htpchecked"); } }

	/// <summary>Runs frames until a popup has slid into place.</summary>
	public Play PopUpStill()
	{
		return Until(p => { DKSprite bg = p.Get<DKSprite>("dspPopUpBG"); return bg != null && !bg.m_Moving && p.IsShown("spPopUpBG"); }).Do("wait 0.1");
	}

	public Play ToMap()
	{
		Do("wait 2", "tap GameButtonBG_PopUpBtnPlay");
		return Until(p => p.State == "GS_MAP/SS_MAP_NORMAL" && p.Phase == 1);
	}

	public Play OpenLevel(int level)
	{
		Do("tap spMapBadge" + level.ToString("000"));
		return Until(p => p.State == "GS_PLAYING/SS_PLAYING_PRELEVELPOPUP" && p.Phase == 2);
	}

	/// <summary>Play on the pre-level popup; a tutorial page that comes up is closed.</summary>
	public Play StartLevel()
	{
		Do("tap GameButtonBG_PopUpBtnPlay");
		Until(p => p.Idle || p.State == "GS_PLAYING/SS_HTPPOPUP");
		if (State == "GS_PLAYING/SS_HTPPOPUP") Do("tap spPopUpBtnClose").Until(p => p.Idle);
		return this;
	}

	/// <summary>Taps a field and runs frames until the board has settled or the level ended.</summary>
	public Play Move(int i, int j)
	{
		TapField(i, j);
		return Until(p => p.Idle || p.State.EndsWith("LEVELCOMPLETE") || p.State.EndsWith("NOMOREMOVES") || p.State.EndsWith("LEVELFAILED"));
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
