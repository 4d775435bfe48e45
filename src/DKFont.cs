/*
 * Loads a font from a text description in Resources under the HILOEXT folder. Each line starts
 * with a keyword (info, common, char or kerning), followed by space-separated key=value pairs.
 * Height, line spacing, glyph rectangles and kerning amounts are read into fields and
 * dictionaries. After that the matching texture is fetched from TexturesContainer, and Free later
 * releases it under the same path. Kerning returns the stored amount for a character pair, or
 * zero.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;

public class DKFont
{
	public struct CharDescriptor
	{
		public ushort x;
		public ushort y;
		public ushort Width;
		public ushort Height;
		public short XOffset;
		public short YOffset;
		public ushort XAdvance;
	}

	public struct KerningPair {
		public int first;
		public int second;
		
		public KerningPair(int f, int s) {
			first = f;
			second = s;
		}
	}

	public string FontName;
	public Texture2D Tex;
	public int Height;
	public int LineSpacing;
	public Dictionary<int, CharDescriptor> Chars = new Dictionary<int, CharDescriptor>();
	Dictionary<KerningPair, int> Kernings = new Dictionary<KerningPair, int>();

	/// <summary>
	/// Returns false if the text asset or the texture cannot be loaded. FontName is set only after
	/// both succeed.
	/// </summary>
	public bool Init(string fontname)
	{
		var txt = (Resources.Load("fonts/" + GameController.HILOEXT + "/" + fontname) as TextAsset)?.text;
		if (txt==null)
		{
			return false;
		}

		var reader = new StringReader(txt);
		string line;
		while ((line = reader.ReadLine())!=null)
		{
			string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int idx;
			int partIdx = 0;
			string value;

			value = parts[partIdx++];
			if (value=="info")
			{
				// Reads only the size key on an info line and stops scanning once it is found.
				while (partIdx<parts.Length)
				{
					value = parts[partIdx++];
					idx = value.IndexOf('=');
					if (idx>=0)
					{
						string tname = value.Substring(0,idx);
						string tvalue = value.Substring(idx+1);
						if (tname=="size")
						{
							Height = int.Parse(tvalue);
							break;
						}
					}
				}
			}

			else if (value=="common")
			{
				while (partIdx<parts.Length)
				{
					value = parts[partIdx++];
					idx = value.IndexOf('=');
					if (idx>=0)
					{
						string tname = value.Substring(0,idx);
						string tvalue = value.Substring(idx+1);
						// Reads only lineHeight on a common line.
						if (tname=="lineHeight")
						{
							LineSpacing = int.Parse(tvalue);
							break;
						}
					}
				}
			}

			else if (value=="char")
			{
				CharDescriptor desc;
				desc = new CharDescriptor();
				// Stays -1 when a char line has no id key, and the glyph is then stored under -1.
				int charid = -1;
				while (partIdx<parts.Length)
				{
					value = parts[partIdx++];
					idx = value.IndexOf('=');
					if (idx>=0)
					{
						string tname = value.Substring(0,idx);
						string tvalue = value.Substring(idx+1);
						if (tname=="id")
						{
							charid = int.Parse(tvalue);
						}
						else if (tname=="x")
						{
							// Position and size fields are ushort, so negative values make Parse
							// throw. The offsets are short and may be negative.
							desc.x = ushort.Parse(tvalue);
						}
						else if (tname=="y")
						{
							desc.y = ushort.Parse(tvalue);
						}
						else if (tname=="width")
						{
							desc.Width = ushort.Parse(tvalue);
						}
						else if (tname=="height")
						{
							desc.Height = ushort.Parse(tvalue);
						}
						else if (tname=="xoffset")
						{
							desc.XOffset = short.Parse(tvalue);
						}
						else if (tname=="yoffset")
						{
							desc.YOffset = short.Parse(tvalue);
						}
						else if (tname=="xadvance")
						{
							desc.XAdvance = ushort.Parse(tvalue);
						}
					}
				}
				// A repeated id overwrites the earlier descriptor.
				Chars[charid] = desc;
				// Raises Height to cover each glyph's lowest edge. For example, size 32 and a
				// glyph with yoffset 4 and height 30 give 34.
				Height = Mathf.Max(Height, desc.YOffset + desc.Height);
			}

			else if (value=="kerning")
			{
				// Any key missing from a kerning line keeps the value -1.
				int first = -1,second = -1,amount = -1;
				while (partIdx<parts.Length)
				{
					value = parts[partIdx++];
					idx = value.IndexOf('=');
					if (idx>=0)
					{
						string tname = value.Substring(0,idx);
						string tvalue = value.Substring(idx+1);
						if (tname=="first")
						{
							first = int.Parse(tvalue);
						}
						else if (tname=="second")
						{
							second = int.Parse(tvalue);
						}
						else if (tname=="amount")
						{
							amount = int.Parse(tvalue);
						}
					}
				}
				// KerningPair is a struct, so keys compare by their two fields through default
				// struct equality. A repeated pair overwrites the earlier amount.
				Kernings[new KerningPair(first, second)] = amount;
			}
		}

		// The texture path uses a Fonts folder under HILOEXT, a different path from the Resources
		// text. Free releases the same key.
		Tex = TexturesContainer.Get(GameController.HILOEXT + "/Fonts/" + fontname);
		if (Tex == null)
		{
			Debug.Log(string.Format("CreateFont() FAILED! Texture '{0}' could not be loaded", fontname));
			return false;
		}
		FontName = fontname;

		return true;
	}

	public void Free()
	{
		Tex = null;
		TexturesContainer.Release(GameController.HILOEXT + "/Fonts/" + FontName);
	}

	/// <summary>
	/// A missing pair throws KeyNotFoundException, which is caught, so the method returns 0. Any
	/// other exception also gives 0.
	/// </summary>
	public int Kerning(int first, int second) {
		try
		{
			return Kernings[new KerningPair(first, second)];
		}
		catch
		{

		}
		return 0;
	}
}
