/*
 * Keeps a static registry of atlas frame definitions, cached Unity sprites with reference counts,
 * and albums that own the sprites created here. LoadSpriteDefs must run before
 * CreateSpriteFromAtlas, which looks a name up in SpriteDefs and builds a GameObject with a
 * SpriteRenderer and a DKSprite. It then either reuses a cached Sprite and raises its count, or
 * creates one through LoadSpriteFromAtlas. DestroySprite lowers that count or releases the
 * texture, and Purge later drops cached sprites whose count has fallen to zero. CreateAlbum gives
 * each album a per-priority queue base, and Clear empties the albums and resets those bases.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class SM 
{
    public static GameController GC; 
    /// <summary>
    /// Holds the atlas texture name, without its four-character extension, and the frame rectangle,
    /// already flipped to a bottom-left origin.
    /// </summary>
    public struct SpriteDef
    {
        public string AtlasName;
        public Rect rcFrame;

        public SpriteDef(string atlasname, Rect rc)
        { AtlasName = atlasname; rcFrame = rc; }
    }

    /// <summary>
    /// The two-argument Vector3 constructor leaves z at 0, so this shared unit scale is (1, 1, 0).
    /// </summary>
    static Vector3 SCALEONE = new Vector3(1f, 1f);

    /// <summary>
    /// Keyed by sprite name; the first definition wins and later duplicates are only logged.
    /// </summary>
    public static Dictionary<string, SpriteDef> SpriteDefs = new Dictionary<string, SpriteDef>();
    /// <summary>
    /// Atlas-built sprites keyed by sprite name; entries are added together with SprRefCnt in
    /// LoadSpriteFromAtlas and removed together with it in Purge.
    /// </summary>
    public static Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// Number of live DKSprites sharing each cached Sprite; an entry may reach zero and stays until
    /// Purge removes it.
    /// </summary>
    public static Dictionary<string, int> SprRefCnt = new Dictionary<string, int>();
    public static List<Album> Albums = new List<Album>();
    /// <summary>
    /// Last queue base handed out per album priority: 0 for the first album at a priority, then 200
    /// more for each further one.
    /// </summary>
    public static Dictionary<int, int> AlbumQueueBase = new Dictionary<int, int>();
    /// <summary>
    /// Scratch list that lets Purge remove entries after iterating, because a Dictionary cannot be
    /// changed while it is enumerated.
    /// </summary>
    public static List<string> killlist = new List<string>();

    public static void LoadSpriteDefs()
    {
        // Every TextAsset in the folder named by GameController.HILOEXT is parsed, so each
        // resolution set has its own definitions.
        TextAsset[] assets = Resources.LoadAll<TextAsset>("gamedata/SpriteDefs_" + GameController.HILOEXT);
        if (assets.Length == 0)
        {
            Debug.Log("No spritedefs found!");
            return;
        }

        for (int n = 0; n < assets.Length; n++)
        {
            XmlDocument doc = new XmlDocument();
            // A malformed asset throws here, which ends the loop for the remaining files.
            doc.LoadXml(assets[n].text);
            if (doc.ChildNodes.Count > 0)
            {
                XmlNodeList SDefs = doc.GetElementsByTagName("TextureAtlas");
                foreach (XmlNode node in SDefs)
                {
                    string AtlasName = node.Attributes.GetNamedItem("imagePath").Value;
                    // Drops the last four characters, e.g. "atlas1.png" becomes "atlas1", the name
                    // later looked up under Atlases/.
                    AtlasName = AtlasName.Substring(0, AtlasName.Length - 4);
                    // Needed to flip each frame's y coordinate below.
                    float AtlasHeight = float.Parse(node.Attributes.GetNamedItem("height").Value);

                    XmlNodeList SPs = node.ChildNodes;
                    foreach (XmlNode sn in SPs)
                    {
                        // Each frame node is read for n, x, y, w and h attributes; a missing
                        // attribute makes GetNamedItem return null and .Value throw.
                        string SpName = sn.Attributes.GetNamedItem("n").Value;
                        // avoid duplicates
                        if (!SpriteDefs.ContainsKey(SpName))
                        {
                            float SpX = float.Parse(sn.Attributes.GetNamedItem("x").Value);
                            float SpY = float.Parse(sn.Attributes.GetNamedItem("y").Value);
                            float SpW = float.Parse(sn.Attributes.GetNamedItem("w").Value);
                            float SpH = float.Parse(sn.Attributes.GetNamedItem("h").Value);

                            // Atlas XML measures y from the top and Unity sprite rects from the
                            // bottom: with height 1024, y 100 and h 50 the rect y becomes 1024 -
                            // 150 = 874.
                            SpY = AtlasHeight - (SpY + SpH);
                            SpriteDef sd = new SpriteDef(AtlasName, new Rect(SpX, SpY, SpW, SpH));
                            SpriteDefs[SpName] = sd;
                        }
                        else
                        {
                            Debug.Log(string.Format("Sprite {0} already defined!", SpName));
                        }
                    }
                }
            }
        }
    }

    public static Album CreateAlbum(int priority)
    {
        // The first album at a priority gets base 0, the next 200, then 400, so albums sharing a
        // priority get separate ranges.
        if (AlbumQueueBase.ContainsKey(priority))
            AlbumQueueBase[priority] += 200;
        else
            AlbumQueueBase[priority] = 0;
        int queuebase = AlbumQueueBase[priority];
        Album a = new Album(priority,queuebase);
        Albums.Add(a);
        return a;
    }

    public static void RemoveAlbum(Album album)
    {
        // Clears the album's sprites before it is dropped from the list.
        album.Clear();
        Albums.Remove(album);
    }

    public static void ClearAlbums()
    {
        foreach (var s in Albums)
        {
            // Albums marked dontdestroy keep their sprites; every album stays in the list.
            if (!s.dontdestroy) s.Clear();
        }
    }

    /// <summary>
    /// Unlike ClearAlbums, clears every album regardless of dontdestroy, empties the list and
    /// resets the queue bases, so the next CreateAlbum at any priority starts at 0 again.
    /// </summary>
    public static void Clear()
    {
        foreach (var s in Albums)
        {
            s.Clear();
        }

        Albums.Clear();
        Albums.TrimExcess();
        AlbumQueueBase = new Dictionary<int, int>();
    }

    /// <summary>
    /// Drops cached atlas sprites whose count is zero or below from both maps, then lets
    /// TexturesContainer purge its own entries; this method does not destroy the Sprite objects
    /// itself.
    /// </summary>
    public static void Purge()
    {
        foreach (var pair in SprRefCnt)
            if (pair.Value <= 0)
                killlist.Add(pair.Key);
        foreach (var sprname in killlist)
        {
            Sprites.Remove(sprname);
            SprRefCnt.Remove(sprname);
         }
        killlist.Clear();
        TexturesContainer.Purge();
    }

    // Create standalone sprite
    public static DKSprite CreateSprite(string sprname, Album album, Transform parent, float width, float height, int pivottype = 0, float pivotx = 0f, float pivoty = 0f)
    {
        // Tries the current resolution folder first and falls back to LO; DestroySprite later
        // calls Release for these same paths.
        var tex = TexturesContainer.Get(GameController.HILOEXT + "/" + sprname);
        if (tex == null)
        {
            tex = TexturesContainer.Get("LO/" + sprname);
            if (tex == null)
            {
                Debug.Log(string.Format("CreateSprite() FAILED! Texture '{0}' could not be loaded", sprname));
                return null;
            }
        }

        // The object name is "sp" plus the part after the last slash, e.g. "ui/button" gives
        // "spbutton"; with no slash LastIndexOf returns -1 and the whole name is kept.
        GameObject go = new GameObject("sp" + sprname.Substring(sprname.LastIndexOf('/') + 1));
        go.layer = GC.DefaultLayer;

        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        DKSprite sc = go.AddComponent<DKSprite>();
        sc.m_SR = sr;
        sc.SetMaterial(GC.DefaultMaterial);

        sc.m_Width = width;
        sc.m_Height = height;
        Vector2 pivot;
        // pivottype 0 puts the pivot at the upper left, 1 at the center, and any other value uses
        // pivotx and pivoty as normalized coordinates.
        if (pivottype == 0)
            pivot = new Vector2(0f, 1f);
        else
        if (pivottype == 1)
            pivot = new Vector2(0.5f, 0.5f);
        else
            pivot = new Vector2(pivotx, pivoty);
        // The rect starts at the texture's bottom-left corner; with a pixels-per-unit of 1, width
        // and height are also the sprite's world size.
        Rect rc = new Rect(0, 0, width, height);
        Sprite spr = Sprite.Create(tex, rc, pivot, 1f);
        sc.m_SR.sprite = spr;
        // The renderer's default color becomes the sprite's starting color.
        sc.m_Color = sr.color;

        if (parent != null)
            sc.transform.parent = parent;

        sc.m_MasterScale = SCALEONE;
        sc.SetScale(SCALEONE);
        sc.SetPosVec(Vector3.zero);
        sc.SetRotation(0f);

        // An empty sprite name with a set texture name makes DestroySprite release the texture
        // instead of touching SprRefCnt.
        sc.m_SpriteName = string.Empty;
        sc.m_TexName = sprname;
        sc.m_Moving = false;
        sc.m_Animating = false;
        sc.m_Scaling = false;
        sc.m_Fading = false;
        sc.m_Rotating = false;

        album.AddSprite(sc);
        // DestroySprite relies on m_Album to hand the sprite back to its album.
        sc.m_Album = album;

        sc.SetPosVec(Vector3.zero);
        return sc;
    }

    /// <summary>
    /// Builds a sprite from a caller-supplied texture; with both m_SpriteName and m_TexName empty,
    /// DestroySprite releases nothing for it.
    /// </summary>
    public static DKSprite CreateSprite(Texture2D tex, Album album, Transform parent, float width, float height, int pivottype = 0, float pivotx = 0f, float pivoty = 0f)
    {
        GameObject go = new GameObject();
        go.layer = GC.DefaultLayer;

        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        DKSprite sc = go.AddComponent<DKSprite>();
        sc.m_SR = sr;
        sc.SetMaterial(GC.DefaultMaterial);

        sc.m_Width = width;
        sc.m_Height = height;
        Vector2 pivot;
        if (pivottype == 0)
            pivot = new Vector2(0f, 1f);
        else
        if (pivottype == 1)
            pivot = new Vector2(0.5f, 0.5f);
        else
            pivot = new Vector2(pivotx, pivoty);
        // Takes the top-left width × height region: with a 256-high texture and height 64, the
        // rect starts at y 192.
        Rect rc = new Rect(0, tex.height-height, width, height);
        Sprite spr = Sprite.Create(tex, rc, pivot, 1f);
        sc.m_SR.sprite = spr;
        sc.m_Color = sr.color;

        if (parent != null)
            sc.transform.parent = parent;

        sc.m_MasterScale = SCALEONE;
        sc.SetScale(SCALEONE);
        sc.SetPosVec(Vector3.zero);
        sc.SetRotation(0f);

        sc.m_SpriteName = string.Empty;
        sc.m_TexName = string.Empty;
        sc.m_Moving = false;
        sc.m_Animating = false;
        sc.m_Scaling = false;
        sc.m_Fading = false;
        sc.m_Rotating = false;

        album.AddSprite(sc);
        sc.m_Album = album;

        sc.SetPosVec(Vector3.zero);
        return sc;
    }

    // pivottype: 0=upper left 1=center 2=custom coords
    // Create sprite from atlas
    public static DKSprite CreateSpriteFromAtlas(string sprname, Album album, Transform parent = null, int pivottype = 0, float pivotx = 0f, float pivoty = 0f)
    {
        // sprite exists?
        if (SpriteDefs.ContainsKey(sprname))
        {
            // SpriteDefs is filled only by LoadSpriteDefs, so before that runs every name falls to
            // the failure branch.
            SpriteDef sdef = SpriteDefs[sprname];

            GameObject go = new GameObject("sp"+sprname);
            go.layer = GC.DefaultLayer;

            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            DKSprite sc = go.AddComponent<DKSprite>();
            sc.m_SR = sr;
            sc.SetMaterial(GC.DefaultMaterial);

            sc.m_Width = sdef.rcFrame.width;
            sc.m_Height = sdef.rcFrame.height;
            // The pivot is stored on the DKSprite rather than used at once, because
            // LoadSpriteFromAtlas reads m_Pivot when it builds the Sprite.
            if (pivottype == 0)
                sc.m_Pivot = new Vector2(0f, 1f);
            else
            if (pivottype == 1)
                sc.m_Pivot = new Vector2(0.5f, 0.5f);
            else
                sc.m_Pivot = new Vector2(pivotx, pivoty);
            sc.m_Color = sr.color;

            if (parent != null)
                sc.transform.parent = parent;

            sc.m_MasterScale = SCALEONE;
            sc.SetScale(SCALEONE);
            sc.SetPosVec(Vector3.zero);
            sc.SetRotation(0f);

            // Must be set before LoadSpriteFromAtlas, which keys the cache and the count by
            // m_SpriteName.
            sc.m_SpriteName = sprname;
            sc.m_TexName = string.Empty;
            sc.m_Moving = false;
            sc.m_Animating = false;
            sc.m_Scaling = false;
            sc.m_Fading = false;
            sc.m_Rotating = false;

            album.AddSprite(sc);
            sc.m_Album = album;

            // is sprite cached?
            if (Sprites.ContainsKey(sprname))
            {
                // A cached Sprite keeps the pivot of whichever call first created it, so a
                // different pivottype here changes only m_Pivot.
                sc.m_SR.sprite = Sprites[sprname];
                SprRefCnt[sprname] = SprRefCnt[sprname] + 1;
            }
            else
                // load sprite
                LoadSpriteFromAtlas(sc, sdef);
            return sc;
        }
        else
        {
            Debug.Log(string.Format("CreateSprite() FAILED! Sprite {0} not found", sprname));
            return null;
        }
    }

    // Don't use LoadSpriteFromAtlas; use CreateSpriteFromAtlas
    public static bool LoadSpriteFromAtlas(DKSprite sprite, SpriteDef sdef)
    {
        // Same current-folder-then-LO lookup as CreateSprite, under the Atlases subfolder.
        Texture2D tex = TexturesContainer.Get(GameController.HILOEXT + "/Atlases/" + sdef.AtlasName);
        if (tex == null)
        {
            tex = TexturesContainer.Get("LO/Atlases/" + sdef.AtlasName);
            if (tex == null)
            {
                Debug.Log(string.Format("CreateSprite() FAILED! Texture {0} could not be loaded", sdef.AtlasName));
                // On this path no cache entry is made, and the DKSprite stays in its album without
                // a Sprite, because CreateSpriteFromAtlas ignores this result.
                return false;
            }
        }

        Sprite spr = Sprite.Create(tex, sdef.rcFrame, sprite.m_Pivot, 1f);

        sprite.m_SR.sprite = spr;
        Sprites[sprite.m_SpriteName] = spr;
        // The count starts at 1 for this first user; later users raise it in
        // CreateSpriteFromAtlas.
        SprRefCnt[sprite.m_SpriteName] = 1;
        return true;
    }

    public static void DestroySprite(DKSprite sprite)
    {
        if (sprite != null)
        {
            // Atlas sprites decrement the shared count, texture sprites release their texture (the
            // "LO" one too, which CreateSprite falls back to), and sprites made from a raw
            // Texture2D release nothing.
            if (sprite.m_SpriteName != string.Empty)
                SprRefCnt[sprite.m_SpriteName]--;
            else if (sprite.m_TexName != string.Empty)
            {
                TexturesContainer.Release(GameController.HILOEXT + "/" + sprite.m_TexName);
                // When HILOEXT is already "LO", both paths are the same, so the second release is
                // skipped.
                if (GameController.HILOEXT != "LO") TexturesContainer.Release("LO/" + sprite.m_TexName);
            }
            // Runs last, after the count or texture for this sprite has been settled.
            sprite.m_Album.DestroySprite(sprite);
        }
    }

    static void OnDestroy()
    {
        Clear();
    }
}
