/*
 * Checks the sprite albums, the weighted die and the file manager outside of any level. The album
 * tests build plain 8 by 8 sprites in an album created through SM and check visibility, draw
 * order, sorting layer and cleanup; the die is rolled 10000 times; and the file manager reads a
 * missing file and then one saved here.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, in the project classes that the first commit lacked.</summary>
public class PartsTests
{
	static DKSprite Sprite(Album album)
	{
		// Each call builds an 8 by 8 RGBA texture and adds its sprite to the given album.
		return SM.CreateSprite(new Texture2D(8, 8, TextureFormat.RGBA32, false, false), album, null, 8, 8);
	}

	static Album NewAlbum()
	{
		Play p = new Play();
		// SM.GC is pointed at the new game's controller before the album is created.
		SM.GC = p.Host.GC;
		return SM.CreateAlbum(3);
	}

	[Fact]
	public void AlbumTempDisableShowsAgainOnlyWhatItHid()
	{
		Album album = NewAlbum();
		DKSprite shown = Sprite(album), hidden = Sprite(album), single = Sprite(album);
		hidden.Disable();
		album.TempDisable();
		Assert.False(shown.isEnabled());
		album.TempEnable();
		Assert.True(shown.isEnabled());
		Assert.False(hidden.isEnabled());

		album.TempDisable(single);
		// A null argument does not hide the sprites that are still shown.
		album.TempDisable(null);
		Assert.False(single.isEnabled());
		Assert.True(shown.isEnabled());
		album.TempEnable();
		Assert.True(single.isEnabled());
	}

	[Fact]
	public void AlbumDrawOrderFollowsBringToFrontAndSendToBack()
	{
		Album album = NewAlbum();
		DKSprite a = Sprite(album), b = Sprite(album), c = Sprite(album);
		// Sprites created one after another draw in that order.
		Assert.True(a.m_SR.sortingOrder < b.m_SR.sortingOrder && b.m_SR.sortingOrder < c.m_SR.sortingOrder);
		album.BringToFront(a);
		Assert.True(a.m_SR.sortingOrder > c.m_SR.sortingOrder);
		album.SendToBack(c);
		Assert.True(c.m_SR.sortingOrder < b.m_SR.sortingOrder);
		album.SetPriority(9);
		// SetPriority(9) moves the album's sprites to sorting layer 9.
		Assert.Equal(9, b.m_SR.sortingLayerID);
	}

	[Fact]
	public void AlbumClearDestroysItsSpritesAlsoThoseGoneWithAParent()
	{
		Play p = new Play();
		p.Do("wait 0.1");
		Album album = SM.CreateAlbum(3);
		DKSprite parent = SM.CreateSpriteFromAtlas("Flower01", album);
		DKSprite child = SM.CreateSpriteFromAtlas("Flower02", album, parent.transform);
		DKSprite other = Sprite(album);
		// The child sprite holds one reference to its atlas sprite.
		Assert.Equal(1, SM.SprRefCnt["Flower02"]);
		Object.Destroy(parent.gameObject);
		// Unity destroys objects at the end of a frame, so a frame runs before the destroyed child
		// compares equal to null.
		p.Do("wait 0.1");
		Assert.True(child == null);
		album.Clear();
		p.Do("wait 0.1");
		Assert.True(other == null);
		// Clearing the album releases the references of both atlas sprites, the child's included.
		Assert.Equal(0, SM.SprRefCnt["Flower02"]);
		Assert.Equal(0, SM.SprRefCnt["Flower01"]);
		Assert.False(album.HasFadingSprites());
	}

	[Fact]
	public void LoadedDieFollowsItsWeights()
	{
		new Play();
		LoadedDie die = new LoadedDie(new[] { 0, 30, 70 });
		int[] counts = new int[3];
		// Weights 0, 30 and 70: index 0 must never come up.
		for (int i = 0; i < 10000; i++) counts[die.NextValue()]++;
		Assert.Equal(0, counts[0]);
		// The ratio of 70 to 30 is about 2.33, so the 2.0 to 2.7 range leaves room for the random
		// counts.
		Assert.InRange(counts[2] / (float)counts[1], 2.0f, 2.7f);
	}

	[Fact]
	public void FileManagerReadsWhatIsThereAndGivesAnEmptyDocumentOtherwise()
	{
		Play p = new Play();
		fileManager.initialize();
		Assert.True(Directory.Exists(Path.Combine(p.Data, "gamedata")));
		// A file that does not exist gives back a document with no nodes.
		Assert.Equal(0, fileManager.loadXMLFile(fileManager.docPath, "gamedata", "nothing", "xml", "plaintext").ChildNodes.Count);

		XmlDocument doc = new XmlDocument();
		XmlElement root = fileManager.createXMLElement(doc, "root", string.Empty);
		doc.AppendChild(root);
		// The element gets attributes a="1" and b="2" from the two arrays, which are read back
		// below.
		root.AppendChild(fileManager.createXMLElement(doc, "item", "text", new[] { "a", "b" }, new[] { "1", "2" }));
		doc.Save(Path.Combine(p.Data, "gamedata", "thing.xml"));
		XmlDocument read = fileManager.loadXMLFile(fileManager.docPath, "gamedata", "thing", "xml", "plaintext");
		XmlElement item = (XmlElement)read.DocumentElement.FirstChild;
		Assert.Equal("text", item.InnerText);
		Assert.Equal("2", item.GetAttribute("b"));
	}
}
