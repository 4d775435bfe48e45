// Stand-in for UnityEngine's rendering side (Material, Texture, Texture2D, Sprite, Renderer,
// SpriteRenderer, Camera, Screen, ParticleSystem, GUIText). Nothing is drawn: textures keep their
// pixels, renderers their state, and bounds are computed in world space.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D keeps a colour array that is allocated on first use, Sprite holds its texture,
	/// rect and pivot, and SpriteRenderer turns these into world bounds through its Transform.
	/// </summary>
	public class Material : Object
	{
		public Material() { }
		/// <summary>A copy of the source material, as Unity's constructor makes it.</summary>
		public Material(Material source) { name = source.name; renderQueue = source.renderQueue; }
		public int renderQueue { get; set; }
	}

	public class Texture : Object
	{
		internal int m_width, m_height;
		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	public enum TextureFormat { RGBA32 = 4 }

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
		{
			m_width = width;
			m_height = height;
		}

		Color[] Pixels { get { return m_pixels ?? (m_pixels = new Color[m_width * m_height]); } }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(Pixels, (y + j) * m_width + x, block, j * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(colors, j * blockWidth, Pixels, (y + j) * m_width + x, blockWidth);
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < colors.Length && i < Pixels.Length; i++) Pixels[i] = colors[i].ToColor();
		}

		/// <summary>
		/// Apply does nothing in this stub, unlike Unity, which uploads the pixel changes to the
		/// GPU.
		/// </summary>
		public void Apply() { }
	}

	public class Sprite : Object
	{
		internal Texture2D m_texture;
		internal Rect m_rect;
		internal Vector2 m_pivot;

		/// <summary>pivot is normalised (0..1) within rect.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite s = new Sprite();
			s.m_texture = texture;
			// The stored rect divides width and height by pixelsPerUnit but keeps x and y, unlike
			// Unity, whose Sprite.rect stays in texture pixels.
			s.m_rect = new Rect(rect.x, rect.y, rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
			s.m_pivot = pivot;
			return s;
		}
	}

	public class Renderer : Component
	{
		bool m_enabled = true;
		public Material sharedMaterial { get; set; }
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		public virtual Bounds bounds
		{
			get { Vector3 p = transform.position; return new Bounds(p, p); }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		/// <summary>The world box of the sprite's rect around its pivot, one unit per pixel.</summary>
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return base.bounds;
				float w = sprite.m_rect.width, h = sprite.m_rect.height;
				float x0 = -sprite.m_pivot.x * w, y0 = -sprite.m_pivot.y * h;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue);
				foreach (Vector3 c in new[] { new Vector3(x0, y0), new Vector3(x0 + w, y0), new Vector3(x0, y0 + h), new Vector3(x0 + w, y0 + h) })
				{
					Vector3 p = transform.TransformPoint(c);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), p.z);
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), p.z);
				}
				return new Bounds(min, max);
			}
		}
	}

	public class Camera : Behaviour
	{
		static Camera s_main;

		public static Camera main { get { return s_main; } }
		public float orthographicSize { get; set; } = 5f;

		/// <summary>
		/// Camera.main here is the first camera whose Awake ran, unlike Unity, which returns the
		/// first enabled camera tagged MainCamera.
		/// </summary>
		void Awake() { if (s_main == null) s_main = this; }

		/// <summary>Orthographic: screen pixels (origin bottom-left) to world units.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = 2f * orthographicSize / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
		}

		internal static void Forget() { s_main = null; }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 768;
		public static int height { get; internal set; } = 1024;
	}

	public class ParticleSystem : Component
	{
		bool m_playing;
		float m_time;

		public float duration { get; set; } = 1f;
		public float startLifetime { get; set; } = 1f;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 1f;
		public float startDelay { get; set; }
		public float gravityModifier { get; set; }

		public void Play() { m_playing = true; m_time = 0f; }
		public void Stop() { m_playing = false; }

		internal override void Tick(float dt)
		{
			if (!m_playing) return;
			m_time += dt;
			if (m_time >= startDelay + duration + startLifetime) m_playing = false;
		}
	}

	public class GUIText : Behaviour
	{
		public string text { get; set; }
	}
}
