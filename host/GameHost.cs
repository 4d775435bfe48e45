/*
 * Builds in code the scene the game expects: a Main Camera at z -10 and a GameController object
 * carrying a GUIText, with named empty materials and particle prefabs assigned to its fields after
 * the game's static tables are reset. Every input call stores the pointer position and button
 * state and then advances one frame through Player.RunFrame with a fixed step, so a tap costs two
 * frames. Run splits one typed command, sends it to these calls and returns the sprite or sound
 * listing, or an error line, as text. No frame runs once Player.HasQuit is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Unity's part for the game: the scene as the scene file would give it (an orthographic Main
/// Camera, the GameController object with its GUIText, materials and particle prefabs), the frame
/// loop at 30 frames a second, and the player's input as typed commands.
/// </summary>
public class GameHost
{
	/// <summary>
	/// The fixed step passed to every frame, so game time advances by exactly 1/30 s per Frame
	/// call, whatever the wall-clock time.
	/// </summary>
	public const float FrameTime = 1f / 30f;

	public GameController GC { get; private set; }
	/// <summary>
	/// The last pointer position and button state, kept between calls so that a frame with no new
	/// input still reports where the pointer is and whether it is held.
	/// </summary>
	Vector3 mouse;
	bool down;

	public GameHost(int width = 768, int height = 1024, int seed = 0, string data = "data")
	{
		// Made first so that the folder exists when its full path is handed to Player.Setup.
		System.IO.Directory.CreateDirectory(data);
		Player.Setup(width, height, System.IO.Path.GetFullPath(data), seed);
		// Reset before the GameController component is added, because AddComponent runs that
		// component's Awake at once.
		ResetGameStatics();
		Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
		// At z -10 the camera sits in front of sprites at z 0; ToScreen uses only its x and y.
		camera.transform.position = new Vector3(0f, 0f, -10f);
		GameObject go = new GameObject("GameController");
		// Added before GameController so that it is already on the object when GameController's
		// Awake runs.
		go.AddComponent<GUIText>();
		GC = go.AddComponent<GameController>();
		GC.matSprite = Mat("Sprite");
		GC.matPixelSnap = Mat("PixelSnap");
		GC.matParticles_Star = Mat("Particles_Star");
		GC.matParticles_Twinkle = Mat("Particles_Twinkle");
		GC.matParticles_Leaf = Mat("Particles_Leaf");
		GC.matParticles_Wood = Mat("Particles_Wood");
		GC.matParticles_Water = Mat("Particles_Water");
		GC.matParticles_Glass = Mat("Particles_Glass");
		GC.matParticles_Lattice = new Material[7];
		// Seven lattice materials, named Particles_Lattice0 through Particles_Lattice6.
		for (int i = 0; i < GC.matParticles_Lattice.Length; i++) GC.matParticles_Lattice[i] = Mat("Particles_Lattice" + i);
		GC.matBoosterFillerLO = new Material[] { Mat("BoosterFillerLO") };
		GC.matBoosterFillerHI = new Material[] { Mat("BoosterFillerHI") };
		// Each particle prefab gets only a name, a Renderer, a duration and a start lifetime;
		// Blast, for example, runs 0.5 s and its particles live 0.6 s.
		GC.refParticles_Blast = Particles("Blast", 0.5f, 0.6f);
		GC.refParticles_MapBlast = Particles("MapBlast", 0.8f, 1f);
		GC.refParticles_BlastRadial = Particles("BlastRadial", 0.4f, 0.5f);
		GC.refParticles_BlastLattice = Particles("BlastLattice", 0.5f, 0.5f);
		GC.refParticles_BlastLattice_Fiver = Particles("BlastLattice_Fiver", 0.5f, 0.5f);
		GC.refParticles_TwinkleStar = Particles("TwinkleStar", 1f, 1f);
		GC.refParticles_CrossMatch = Particles("CrossMatch", 0.6f, 0.6f);
		GC.refBoosterFiller = new GameObject("BoosterFiller");
		GC.DefaultLayer = 0;
	}

	/// <summary>What a new process starts with: the game's static state as first loaded.</summary>
	static void ResetGameStatics()
	{
		GameController.HILOMULT = 1;
		GameController.HILOEXT = "LO";
		SM.SpriteDefs = new Dictionary<string, SM.SpriteDef>();
		SM.Sprites = new Dictionary<string, Sprite>();
		SM.SprRefCnt = new Dictionary<string, int>();
		SM.Albums = new List<Album>();
		SM.AlbumQueueBase = new Dictionary<int, int>();
	}

	static Material Mat(string name)
	{
		Material m = new Material();
		m.name = name;
		return m;
	}

	static ParticleSystem Particles(string name, float duration, float lifetime)
	{
		GameObject go = new GameObject("Particles_" + name);
		go.AddComponent<Renderer>();
		ParticleSystem ps = go.AddComponent<ParticleSystem>();
		ps.duration = duration;
		ps.startLifetime = lifetime;
		return ps;
	}

	public bool HasQuit { get { return Player.HasQuit; } }

	public void Frame(bool escape = false)
	{
		if (!Player.HasQuit) Player.RunFrame(FrameTime, mouse, down, escape);
	}

	public void Wait(float seconds)
	{
		// Rounds to whole frames with a floor of one: wait 1 gives 30 frames, and wait 0.01 rounds
		// to 0 and is raised to 1. The loop also stops early if the game quits.
		int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
		for (int i = 0; i < frames && !Player.HasQuit; i++) Frame();
	}

	/// <summary>
	/// Each pointer call runs one frame with the new state, so Tap is one frame held down followed
	/// by one frame released.
	/// </summary>
	public void Down(float x, float y) { mouse = new Vector3(x, y); down = true; Frame(); }
	public void Move(float x, float y) { mouse = new Vector3(x, y); Frame(); }
	public void Up() { down = false; Frame(); }
	public void Tap(float x, float y) { Down(x, y); Up(); }

	/// <summary>Taps the centre of the enabled sprite whose GameObject has this name.</summary>
	public bool Tap(string name)
	{
		foreach (SpriteRenderer r in Player.Sprites())
		{
			// Spaces are compared as underscores, the form Screen prints, so a name copied from
			// screen output can be tapped; the first match in Player.Sprites order wins.
			if (r.gameObject.name.Replace(' ', '_') == name)
			{
				Vector3 p = ToScreen(r.bounds.center);
				Tap(p.x, p.y);
				return true;
			}
		}
		return false;
	}

	public static Vector3 ToScreen(Vector3 world)
	{
		// World units per pixel, since the orthographic size is half the view height. With size 5
		// on a 768x1024 screen, unit = 10/1024, and world (1, 0) maps to x = 102.4 + 384 = 486.4,
		// y = 512, with y counted up from the bottom.
		float unit = 2f * Camera.main.orthographicSize / UnityEngine.Screen.height;
		Vector3 c = Camera.main.transform.position;
		return new Vector3((world.x - c.x) / unit + UnityEngine.Screen.width / 2f, (world.y - c.y) / unit + UnityEngine.Screen.height / 2f);
	}

	/// <summary>One line per enabled sprite in draw order: object, sprite, screen x y, alpha.</summary>
	public List<string> Screen()
	{
		List<SpriteRenderer> shown = new List<SpriteRenderer>(Player.Sprites());
		List<SpriteRenderer> ordered = new List<SpriteRenderer>(shown);
		// Sorts by sorting layer, then by order. Ties keep Player.Sprites order through their
		// index in the unsorted copy, because List.Sort is not stable.
		ordered.Sort((a, b) => a.sortingLayerID != b.sortingLayerID ? a.sortingLayerID.CompareTo(b.sortingLayerID)
			: a.sortingOrder != b.sortingOrder ? a.sortingOrder.CompareTo(b.sortingOrder) : shown.IndexOf(a).CompareTo(shown.IndexOf(b)));
		List<string> lines = new List<string>();
		foreach (SpriteRenderer r in ordered)
		{
			DKSprite s = r.gameObject.GetComponent<DKSprite>();
			// The name falls back from the atlas sprite name to the texture name to a dash, so
			// every line has exactly five fields.
			string sprite = s == null ? "-" : !string.IsNullOrEmpty(s.m_SpriteName) ? s.m_SpriteName : !string.IsNullOrEmpty(s.m_TexName) ? s.m_TexName : "-";
			Vector3 p = ToScreen(r.bounds.center);
			// The invariant culture keeps the decimal point a dot. Positions round to whole pixels
			// and alpha to at most two decimals, so 0.5 prints as 0.5 and 1 as 1.
			lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2:0} {3:0} {4:0.##}", r.gameObject.name.Replace(' ', '_'), sprite, p.x, p.y, r.color.a));
		}
		return lines;
	}

	/// <summary>One line per playing sound: clip, volume.</summary>
	public List<string> Sound()
	{
		List<string> lines = new List<string>();
		foreach (AudioSource a in Player.Sources())
			lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##}", a.clip.name, a.volume));
		return lines;
	}

	/// <summary>Runs one typed command; returns what it prints.</summary>
	public string Run(string line)
	{
		// Splits on spaces and tabs, dropping empty words. A blank line, or one whose first word
		// starts with #, returns nothing and runs no frame.
		string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return string.Empty;
		// Parses word i only when called, so a missing or non-numeric argument throws out of Run.
		Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
		switch (w[0])
		{
			case "wait": Wait(num(1)); break;
			case "tap":
				// Two arguments with a numeric first one are tapped as coordinates; otherwise the
				// first argument is looked up as a sprite name.
				if (w.Length == 3 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) Tap(x, num(2));
				else if (!Tap(w[1])) return "no sprite " + w[1];
				break;
			case "down": Down(num(1), num(2)); break;
			case "move": Move(num(1), num(2)); break;
			case "up": Up(); break;
			case "key":
				// Only escape is known; it runs one frame with the escape flag set.
				if (w[1] != "escape") return "unknown key " + w[1];
				Frame(true);
				break;
			case "screen": return string.Join(Environment.NewLine, Screen());
			case "sound": return string.Join(Environment.NewLine, Sound());
			case "quit": Application.Quit(); break;
			default: return "unknown command " + w[0];
		}
		return string.Empty;
	}
}
