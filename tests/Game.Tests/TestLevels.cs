using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Writes a user copy of levels.xml into a data folder (the game reads it before the bundled one).
/// A board is 9 rows of 9 characters: a digit or a..f is a fixed flower (10..15), '.' a random one,
/// '#' no field. The topmost field of each column holds its spawner. The map places go to a user
/// mapcoords.xml, which then holds just these levels and the two gardens.
/// </summary>
public static class TestLevels
{
	/// <summary>A board with no move and no match for any colour: (2i + j) mod 5.</summary>
	public static string[] Calm()
	{
		string[] rows = new string[9];
		for (int i = 0; i < 9; i++)
		{
			StringBuilder b = new StringBuilder();
			for (int j = 0; j < 9; j++) b.Append((char)('0' + (2 * i + j) % 5));
			rows[i] = b.ToString();
		}
		return rows;
	}

	/// <summary>Calm() with flower 5 put at the given (i, j) cells.</summary>
	public static string[] CalmWith(params int[] cells)
	{
		string[] rows = Calm();
		for (int k = 0; k < cells.Length; k += 2)
		{
			char[] r = rows[cells[k]].ToCharArray();
			r[cells[k + 1]] = '5';
			rows[cells[k]] = new string(r);
		}
		return rows;
	}

	public class Spec
	{
		public string[] Rows = Enumerable.Repeat(".........", 9).ToArray();
		public int Moves = 20;
		public int[] Flowers = { 0, 1, 2, 3, 4, 5 };
		public string Goals = "<goalreqres grr5=\"6\"/>";
		/// <summary>Extra attributes for a field: jel, bug, ghs, web (key "i,j").</summary>
		public Dictionary<string, Dictionary<string, string>> Fields = new Dictionary<string, Dictionary<string, string>>();

		public Spec Set(int i, int j, string attr, string value)
		{
			string k = i + "," + j;
			if (!Fields.ContainsKey(k)) Fields[k] = new Dictionary<string, string>();
			Fields[k][attr] = value;
			return this;
		}
	}

	public static void Write(string data, params Spec[] levels)
	{
		StringBuilder x = new StringBuilder("<levels>\n<level ID=\"DUMMY\"/>\n");
		StringBuilder places = new StringBuilder("<mapcoords><garden ID=\"1\" x=\"0\" y=\"585\"/><garden ID=\"2\" x=\"0\" y=\"1755\"/>");
		for (int n = 0; n < levels.Length; n++)
		{
			Spec s = levels[n];
			x.AppendFormat("<level ID=\"{0}\"><incf", n + 1);
			foreach (int f in s.Flowers) x.AppendFormat(" f{0}=\"on\"", f);
			x.AppendFormat("/><s1s>100</s1s><s2s>300</s2s><s3s>600</s3s><moves>{0}</moves>{1}", s.Moves, s.Goals);
			places.AppendFormat("<level ID=\"{0}\" x=\"{1}\" y=\"{2}\"/>", n + 1, -200 + 100 * n, -350 + 150 * n);
			x.Append("<fields>\n");
			Dictionary<string, Dictionary<string, string>> f2 = Feeders(s);
			foreach (KeyValuePair<string, Dictionary<string, string>> kv in f2)
			{
				x.Append("<field");
				foreach (KeyValuePair<string, string> a in kv.Value) x.AppendFormat(" {0}=\"{1}\"", a.Key, a.Value);
				x.Append("/>\n");
			}
			x.Append("</fields></level>\n");
		}
		x.Append("</levels>\n");
		Directory.CreateDirectory(Path.Combine(data, "gamedata"));
		File.WriteAllText(Path.Combine(data, "gamedata", "levels.xml"), x.ToString());
		File.WriteAllText(Path.Combine(data, "gamedata", "mapcoords.xml"), places.Append("</mapcoords>").ToString());
	}

	/// <summary>The topmost field of its column holds the spawner.</summary>
	static bool Top(string[] rows, int i, int j)
	{
		for (int k = 0; k < i; k++) if (rows[k][j] != '#') return false;
		return true;
	}

	static readonly int[,] D = { { -1, 0 }, { 0, 1 }, { 1, 0 }, { 0, -1 } };

	/// <summary>The fields with feeder directions and spawner distances as SetFeeders gives them.</summary>
	static Dictionary<string, Dictionary<string, string>> Feeders(Spec s)
	{
		var F = new Dictionary<string, Dictionary<string, string>>();
		for (int i = 0; i < 9; i++)
			for (int j = 0; j < 9; j++)
			{
				char c = s.Rows[i][j];
				if (c == '#') continue;
				int fl = c == '.' ? 100 : c <= '9' ? c - '0' : c - 'a' + 10;
				var a = new Dictionary<string, string> { { "i", "" + i }, { "j", "" + j }, { "fl", "" + fl }, { "sp", Top(s.Rows, i, j) ? "True" : "False" },
					{ "spd", "-1" }, { "fd", "-1" }, { "jel", "0" }, { "bug", "0" }, { "ghs", "False" }, { "web", "False" } };
				if (s.Fields.ContainsKey(i + "," + j)) foreach (var kv in s.Fields[i + "," + j]) a[kv.Key] = kv.Value;
				F[i + "," + j] = a;
			}
		Func<int, int, Dictionary<string, string>> at = (i, j) => F.ContainsKey(i + "," + j) ? F[i + "," + j] : null;
		Func<Dictionary<string, string>, bool> feedable = a => { int fl = int.Parse(a["fl"]); return (fl == -1 || fl == 100 || (fl >= 0 && fl < 8)) && a["ghs"] == "False" && a["web"] == "False"; };
		for (bool changed = true; changed;)
		{
			changed = false;
			var pending = new List<KeyValuePair<Dictionary<string, string>, int>>();
			foreach (var a in F.Values)
			{
				if (a["fd"] != "-1" || a["sp"] == "True" || !feedable(a)) continue;
				int i = int.Parse(a["i"]), j = int.Parse(a["j"]);
				for (int d = 0; d < 4; d++)
				{
					var n = at(i + D[d, 0], j + D[d, 1]);
					if (n != null && (n["sp"] == "True" || n["fd"] != "-1") && n["ghs"] == "False") { pending.Add(new KeyValuePair<Dictionary<string, string>, int>(a, d)); changed = true; break; }
				}
			}
			foreach (var p in pending) p.Key["fd"] = "" + p.Value;
		}
		foreach (var a in F.Values)
		{
			if (!feedable(a)) continue;
			var n = a;
			for (int dist = 0; ; dist++)
			{
				if (n["sp"] == "True") { a["spd"] = "" + dist; break; }
				if (n["fd"] == "-1") break;
				int d = int.Parse(n["fd"]);
				n = at(int.Parse(n["i"]) + D[d, 0], int.Parse(n["j"]) + D[d, 1]);
			}
		}
		return F;
	}
}
