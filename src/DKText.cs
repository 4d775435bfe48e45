/*
 * Renders a multi-line string into one new RGBA texture using a bitmap font, then wraps that
 * texture in a sprite. Init stores the layout settings and calls Rebuild. Rebuild lays out each
 * line's glyphs from the font's descriptors and kerning, then sizes the texture to the widest line
 * and the spaced line count. It centres each line horizontally and copies glyph pixels from the
 * font texture, blending where glyphs overlap, before handing the texture to SM.CreateSprite. The
 * other public methods forward to that sprite, and Destroy or OnDestroy releases the texture.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class DKText : MonoBehaviour {
	private List<LineData> m_lines = new List<LineData>();
	/// <summary>
	/// Source rectangle of a glyph in the font texture, in bottom-up rows, and the glyph's
	/// destination corner in the output texture.
	/// </summary>
	private struct CharData {
		public int srcx, srcy, destx, desty, width, height;
	}
	/// <summary>
	/// One laid-out line: its text, one CharData per character, and its pixel width from x 0 to the
	/// right edge of the last glyph.
	/// </summary>
	private struct LineData {
		public string text;
		public CharData[] cdata;
		public int width;
	}
	
	private string m_text;
	private DKFont m_font;
	private Vector2 m_pivot;
	private Vector3 m_pos;
	private Transform m_parent;
	private int m_charspc;
	private float m_linespc;
	private Album m_album;
	
	private Texture2D m_tex;
	private DKSprite m_sprite;
	
	private int m_width, m_height;
	
	public DKSprite Sprite { get { return m_sprite; } }
	/// <summary>
	/// Always returns true; a failure inside Rebuild is only logged.
	/// </summary>
	public bool Init(string text, DKFont font, int charspc, float linespc, Vector2 pivot, Vector3 pos, Album album, Transform parent) {
		m_text = text;
		m_font = font;
		m_charspc = charspc;
		m_linespc = linespc;
		m_pivot = pivot;
		m_pos = pos;
		m_album = album;
		m_parent = parent;
		
		Rebuild();
		return true;
	}
	
	/// <summary>
	/// An empty line keeps its place and has no width. m_lines is never cleared, so calling this
	/// twice would keep the old lines.
	/// </summary>
	private void Rebuild() {
		if (m_tex != null) {
			Destroy(m_tex);
			m_tex = null;
		}
		
		DKFont.CharDescriptor cd;
		StringReader sr = new StringReader(m_text);
		string line;
		int texheight = m_font.Tex.height;
		
		m_width = 0;
		
		while ((line = sr.ReadLine()) != null) {
			LineData ld = new LineData();
			ld.text = line;
			CharData[] cd1 = new CharData[line.Length];
			// Starting at minus the first glyph's XOffset puts that glyph's left edge at x 0.
			int curx = line.Length > 0 ? -m_font.Chars[line[0]].XOffset : 0;
			int prevchar = -1;
			for (int i = 0; i < line.Length; i++) {
				int index = line[i];
				cd = m_font.Chars[index];
				cd1[i].srcx = cd.x;
				// The font's y counts down from the top, and texture rows count up from the
				// bottom. For example, with a 256-high texture, y = 10 and height 20, the glyph's
				// bottom row is 256 - 10 - 20 = 226.
				cd1[i].srcy = texheight - cd.y - cd.Height;
				cd1[i].width = cd.Width;
				cd1[i].height = cd.Height;
				int kerning = m_font.Kerning(prevchar, index);
				cd1[i].destx = curx + cd.XOffset + kerning;
				cd1[i].desty = m_font.Height - cd.YOffset - cd.Height;
				// The pen advances by the glyph's advance plus the extra character spacing, and
				// kerning is added both to this glyph's position and to the advance.
				curx += (cd.XAdvance + m_charspc + kerning);
				prevchar = index;
			}
			
			ld.width = line.Length > 0 ? cd1[line.Length-1].destx + cd1[line.Length-1].width : 0;
			if (m_width < ld.width) m_width = ld.width;
			
			ld.cdata = cd1;
			m_lines.Add(ld);
		}
		
		// Line pitch is the font's line spacing scaled by m_linespc and rounded to the nearest
		// pixel. With Height 32, LineSpacing 36 and linespc 1.0 the pitch is 36 and lsdif is -4,
		// so three lines need 3*32 + 2*4 = 104 rows.
		int newlinesp = Mathf.FloorToInt(m_font.LineSpacing * m_linespc + 0.5f);
		int lsdif = m_font.Height - newlinesp;
		
		m_height = m_lines.Count * m_font.Height - (m_lines.Count-1) * lsdif;
		
		m_tex = new Texture2D(m_width, m_height, TextureFormat.RGBA32, false, false);
		
		if (m_tex == null) {
			Debug.Log("Unable to create texture for DKText");
			return;
		}
		
		Color32[] blank = new Color32[m_tex.width * m_tex.height];
		for (int i = 0; i < blank.Length; i++) {
			blank[i] = Color.clear;
		}
		m_tex.SetPixels32(blank);
		m_tex.Apply();
		
		for (int li = 0; li < m_lines.Count; li++) {
			LineData ld = m_lines[li];
			// Integer halves centre the line: a texture width of 101 and a line width of 50 give
			// an offset of 50 - 25 = 25.
			int lineoff = m_width / 2 - ld.width / 2;
			for (int k = 0; k < ld.text.Length; k++) {
				ld.cdata[k].destx += lineoff;
				// Rows count from the bottom, so the last line sits at row 0 and each earlier line
				// is one pitch higher.
				ld.cdata[k].desty += (m_lines.Count-li-1) * newlinesp;
				Color[] arrsrc = m_font.Tex.GetPixels(ld.cdata[k].srcx, ld.cdata[k].srcy, ld.cdata[k].width, ld.cdata[k].height);
				Color[] arrdst = m_tex.GetPixels(ld.cdata[k].destx, ld.cdata[k].desty, ld.cdata[k].width, ld.cdata[k].height);
				
				for (int l = 0; l < arrsrc.Length; l++) {
					Color src = arrsrc[l];
					Color dst = arrdst[l];
					// Where the destination is still transparent, the glyph pixel is kept as read.
					// Otherwise the more opaque existing pixel wins, or the glyph is laid over it
					// with its own alpha and a combined alpha of 1-(1-sa)(1-da).
					if (dst.a == 0.0f) continue;
					if (src.a == 0.0f || dst.a > src.a) {
						arrsrc[l] = dst;
					} else {
						float oa = src.a;
						float na = 1.0f - (1.0f - src.a) * (1.0f - dst.a);
						
						arrsrc[l].r = oa * src.r + (1.0f - oa) * dst.r;
						arrsrc[l].g = oa * src.g + (1.0f - oa) * dst.g;
						arrsrc[l].b = oa * src.b + (1.0f - oa) * dst.b;
						arrsrc[l].a = na;
					}
				}
				
				m_tex.SetPixels(ld.cdata[k].destx, ld.cdata[k].desty, ld.cdata[k].width, ld.cdata[k].height, arrsrc);
			}
		}
		m_tex.Apply();
		
		m_sprite = SM.CreateSprite(m_tex, m_album, m_parent, m_width, m_height, 2, m_pivot.x, m_pivot.y);
		
		if (m_sprite == null) {
			Debug.Log("Unable to create sprite for DKText");
			return;
		}
		
		m_sprite.name = "spText " + m_lines[0].text;
		m_sprite.SetPosVec(m_pos);
	}
	
	public void Enable() {
		m_sprite.Enable();
	}
	
	public void Disable() {
		m_sprite.Disable();
	}
	
	public void SetMaterial(Material mat) {
		m_sprite.SetMaterial(mat);
	}
	
	public void SetMasterScale(Vector3 scale) {
		m_sprite.SetMasterScale(scale);
	}
	
	public void SetScale(Vector3 scale) {
		m_sprite.SetScale(scale);
	}
	
	/// <summary>
	/// Releases the sprite through SM and the texture before destroying the game object. OnDestroy
	/// repeats the texture release, so the texture is also freed when the object is destroyed
	/// another way.
	/// </summary>
	public void Destroy() {
		if (m_sprite != null) {
			SM.DestroySprite(m_sprite);
			m_sprite = null;
		}
		if (m_tex != null) {
			Destroy(m_tex);
			m_tex = null;
		}
		Destroy(this.gameObject);
	}
	
	private void OnDestroy() {
		if (m_tex != null) {
			Destroy(m_tex);
			m_tex = null;
		}
	}
}
