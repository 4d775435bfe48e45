using UnityEngine;
using System.IO;
using System.Xml;

/// <summary>
/// The user data folder (Unity's persistent data path) and the XML files kept in it.
/// </summary>
public static class fileManager
{
	public static string docPath { get { return Application.persistentDataPath; } }

	public static void initialize()
	{
		Directory.CreateDirectory(docPath + "/gamedata");
	}

	/// <summary>
	/// The document of path/folder/name.ext, or an empty document when there is no such file.
	/// "plaintext" is the one storage mode.
	/// </summary>
	public static XmlDocument loadXMLFile(string path, string folder, string name, string ext, string mode)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		string file = path + "/" + folder + "/" + name + "." + ext;
		if (mode == "plaintext" && File.Exists(file))
			doc.Load(file);
		return doc;
	}

	public static XmlElement createXMLElement(XmlDocument doc, string name, string text, string[] names = null, string[] values = null)
	{
		XmlElement el = doc.CreateElement(name);
		if (!string.IsNullOrEmpty(text))
			el.InnerText = text;
		if (names != null)
			for (int i = 0; i < names.Length; i++)
				el.SetAttribute(names[i], values[i]);
		return el;
	}
}
