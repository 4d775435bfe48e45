// Stand-in for UnityEngine's player loop and its statics (Input, Time, Debug, Application,
// KeyCode), with Player, the one entry the host uses to set the screen and run frames.
using System;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27 }

	public static class Input
	{
		static bool s_down, s_wasDown, s_escape;

		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButton(int button) { return button == 0 && s_down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_down && !s_wasDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !s_down && s_wasDown; }
		public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Escape && s_escape; }

		internal static void Set(Vector3 mouse, bool down, bool escape)
		{
			s_wasDown = s_down;
			s_down = down;
			s_escape = escape;
			mousePosition = mouse;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = ".";

		public static void Quit()
		{
			if (Player.HasQuit) return;
			Player.HasQuit = true;
			Scene.Quit();
		}
	}

	/// <summary>The host's side of Unity: the screen, the data folder, the seed and the frames.</summary>
	public static class Player
	{
		/// <summary>Set once Application.Quit() has run: the host ends.</summary>
		public static bool HasQuit { get; internal set; }

		/// <summary>Starts a new empty scene.</summary>
		public static void Setup(int width, int height, string persistentDataPath, int seed)
		{
			Scene.Reset();
			Camera.Forget();
			Screen.width = width;
			Screen.height = height;
			Application.persistentDataPath = persistentDataPath;
			HasQuit = false;
			Random.Seed(seed);
			Input.Set(Vector3.zero, false, false);
			Input.Set(Vector3.zero, false, false);
		}

		/// <summary>One frame: the input state for it, then Start, Update, LateUpdate and the end of the frame.</summary>
		public static void RunFrame(float deltaTime, Vector3 mouse, bool buttonDown, bool escape)
		{
			Time.deltaTime = deltaTime;
			Input.Set(mouse, buttonDown, escape);
			Scene.Frame(deltaTime);
		}

		/// <summary>The enabled sprite renderers, in creation order.</summary>
		public static SpriteRenderer[] Sprites()
		{
			return Scene.components.FindAll(c => !c.m_destroyed && c is SpriteRenderer r && r.enabled && !r.gameObject.m_destroyed)
				.ConvertAll(c => (SpriteRenderer)c).ToArray();
		}

		/// <summary>The audio sources that are playing, in creation order.</summary>
		public static AudioSource[] Sources()
		{
			return Scene.components.FindAll(c => !c.m_destroyed && c is AudioSource a && a.isPlaying && !a.gameObject.m_destroyed)
				.ConvertAll(c => (AudioSource)c).ToArray();
		}
	}
}
