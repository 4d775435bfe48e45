// Stand-in for UnityEngine's assets and sound (Resources, TextAsset, AudioClip, AudioSource): files
// come from the project's Resources/ folder, found by walking up from the current directory.
// Paths have no extension and are not case-sensitive. Text files give a TextAsset, a .png gives a
// blank Texture2D of the size in its header, a .wav gives an AudioClip of its length.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		bool m_playing;
		float m_time;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public int priority { get; set; }
		public bool loop { get; set; }

		/// <summary>A source with no clip is not playing; a clip plays for its length unless looped.</summary>
		public bool isPlaying { get { return m_playing && clip != null; } }

		public void Play() { if (!m_playing) m_time = 0f; m_playing = true; }
		public void Stop() { m_playing = false; m_time = 0f; }
		public void Pause() { m_playing = false; }

		internal override void Tick(float dt)
		{
			if (!isPlaying) return;
			m_time += dt;
			if (m_time >= clip.length)
			{
				if (loop) m_time -= clip.length;
				else Stop();
			}
		}
	}

	public static class Resources
	{
		static string s_root;

		internal static string Root
		{
			get
			{
				if (s_root != null) return s_root;
				for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) return s_root = Path.Combine(d.FullName, "Resources");
				return null;
			}
		}

		static string FindDir(string path)
		{
			string dir = Root;
			if (dir == null) return null;
			foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string next = null;
				foreach (string d in Directory.GetDirectories(dir))
					if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) { next = d; break; }
				if (next == null) return null;
				dir = next;
			}
			return dir;
		}

		public static Object Load(string path)
		{
			int slash = path.LastIndexOf('/');
			string dir = FindDir(slash < 0 ? string.Empty : path.Substring(0, slash));
			if (dir == null) return null;
			string name = path.Substring(slash + 1);
			foreach (string f in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
					return Read(f);
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path) as T;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> all = new List<T>();
			string dir = FindDir(path);
			if (dir != null)
			{
				string[] files = Directory.GetFiles(dir);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string f in files)
					if (Read(f) is T t) all.Add(t);
			}
			return all.ToArray();
		}

		static Object Read(string file)
		{
			Object o;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".png")
			{
				byte[] h = new byte[24];
				using (FileStream s = File.OpenRead(file)) s.ReadExactly(h, 0, 24);
				o = new Texture2D(BigEndian(h, 16), BigEndian(h, 20), TextureFormat.RGBA32, false, false);
			}
			else if (ext == ".wav")
			{
				byte[] w = File.ReadAllBytes(file);
				int rate = BitConverter.ToInt32(w, 28);
				o = new AudioClip { length = (w.Length - 44) / (float)rate };
			}
			else
			{
				o = new TextAsset { text = File.ReadAllText(file) };
			}
			o.name = Path.GetFileNameWithoutExtension(file);
			return o;
		}

		static int BigEndian(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }
	}
}
