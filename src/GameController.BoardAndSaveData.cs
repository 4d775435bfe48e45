/*
 * Builds the match-three board for the current level and handles its persistence in XML files.
 * InitBoard copies the level's fields into the board grids and centres the board anchor, then
 * fills random cells without creating lines. RebuildBoardBG and RebuildFlowers draw sprites from
 * those grids. CheckForMatches and MatchesInDir scan for lines of equal flowers, and the pointer
 * helpers turn mouse positions into cells. Settings, progress, garden requirements and map
 * coordinates are read from and written to XML, either under fileManager.docPath or from bundled
 * resources, with matching element and attribute names.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Xml;
using System.Security.Cryptography;
using static ENUM;

public partial class GameController : MonoBehaviour {
	/// <summary>
	/// Writes one "garden" element per garden from index 1, each holding GARDENHF × GARDENWF "req"
	/// children with the cell's ReqFld and ReqFlw values. The output then overwrites
	/// gamedata/gardens.xml.
	/// </summary>
	public void SaveGardens () {
		// The value arrays are refilled and reused for every element, so each createXMLElement
		// call must take their current contents.
		string[] gardenattnames = new string[] {
			"ID", "icy", "cloudy" };
		string[] gardenattvalues = new string[] {
			"DUMMY", "", "" };
		string[] reqattnames = new string[] {
			"i", "j", "fld", "flw" };
		string[] reqattvalues = new string[] {
			"", "", "", "" };

		XmlDocument xmldoc = new XmlDocument ();
		XmlElement gardensel = fileManager.createXMLElement (xmldoc, "gardens", "");
		xmldoc.AppendChild (gardensel);

		// The placeholder garden with ID "DUMMY" and empty flags goes first. The loop below starts
		// at 1, so slot 0 of Gardens is written only as this placeholder.
		XmlElement gardenel = fileManager.createXMLElement (xmldoc, "garden", "", gardenattnames, gardenattvalues);
		gardensel.AppendChild (gardenel);
		for (int g = 1; g < Gardens.Count; g++) {
			gardenattvalues [0] = string.Format ("{0}", g);
			gardenattvalues [1] = Gardens [g].icy.ToString ();
			gardenattvalues [2] = Gardens [g].cloudy.ToString ();
			gardenel = fileManager.createXMLElement (xmldoc, "garden", "", gardenattnames, gardenattvalues);
			for (int i = 0; i < GARDENHF; i++) {
				for (int j = 0; j < GARDENWF; j++) {
					reqattvalues [0] = i.ToString ();
					reqattvalues [1] = j.ToString ();
					reqattvalues [2] = Gardens [g].ReqFld [i, j].ToString ();
					reqattvalues [3] = Gardens [g].ReqFlw [i, j].ToString ();
					gardenel.AppendChild (fileManager.createXMLElement (xmldoc, "req", "", reqattnames, reqattvalues));
				}
			}

			gardensel.AppendChild (gardenel);
		}

		xmldoc.Save (fileManager.docPath + "/gamedata/gardens.xml");
	}

	public void LoadMapCoords () {
		// The copy under the document folder takes precedence. If it yields no nodes, the bundled
		// gamedata/mapcoords resource is used, and if that asset is absent too, positions stay
		// unchanged.
		XmlDocument xmldoc = fileManager.loadXMLFile (fileManager.docPath, "gamedata", "mapcoords", "xml", "plaintext");
		XmlAttributeCollection atts;
		if (xmldoc.ChildNodes.Count == 0) {
			xmldoc = new XmlDocument ();
			TextAsset xmlresource = Resources.Load<TextAsset> ("gamedata/mapcoords");
			if (xmlresource != null) {
				xmldoc.LoadXml (xmlresource.text);
			} else {
				return;
			}
		}

		int tri, tgi;
		float tx, ty;

		// GetElementsByTagName matches at any depth. An element whose ID, x or y is missing or
		// does not parse is skipped without error, and the other elements are still applied.
		XmlNodeList triels = xmldoc.GetElementsByTagName ("level");
		foreach (XmlNode triel in triels) {
			atts = triel.Attributes;
			XmlAttribute att = atts ["ID"];
			if (att != null) {
				if (int.TryParse (att.Value, out tri)) {
					att = atts ["x"];
					if (att != null) {
						if (float.TryParse (att.Value, out tx)) {
							att = atts ["y"];
							if (att != null) {
								if (float.TryParse (att.Value, out ty)) {
									Levels [tri].MapX = tx;
									Levels [tri].MapY = ty;
								}
							}
						}
					}
				}
			}
		}

		XmlNodeList tgiels = xmldoc.GetElementsByTagName ("garden");
		foreach (XmlNode tgiel in tgiels) {
			atts = tgiel.Attributes;
			XmlAttribute att = atts ["ID"];
			if (att != null) {
				if (int.TryParse (att.Value, out tgi)) {
					att = atts ["x"];
					if (att != null) {
						if (float.TryParse (att.Value, out tx)) {
							att = atts ["y"];
							if (att != null) {
								if (float.TryParse (att.Value, out ty)) {
									Gardens [tgi].MapX = tx;
									Gardens [tgi].MapY = ty;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Levels from 1 to Count-1 are written in order. After every sixth level, the garden numbered
	/// level/6 is written: level 6 is followed by garden 1, and level 12 by garden 2. The ID, x and
	/// y attribute names match what LoadMapCoords reads back.
	/// </summary>
	public void SaveMapCoords () {
		string[] mapattnames = new string[] {
			"ID", "x", "y" };
		string[] mapattvalues = new string[] {
			"", "", "" };
		XmlDocument xmldoc = new XmlDocument ();
		XmlElement el;
		XmlElement mapel = fileManager.createXMLElement (xmldoc, "mapcoords", "");
		xmldoc.AppendChild (mapel);

		for (int i = 1; i < Levels.Count; i++) {
			mapattvalues [0] = i.ToString ();
			mapattvalues [1] = Levels [i].MapX.ToString ();
			mapattvalues [2] = Levels [i].MapY.ToString ();
			el = fileManager.createXMLElement (xmldoc, "level", "", mapattnames, mapattvalues);
			mapel.AppendChild (el);
			if (i % 6 == 0) {
				int gi = i / 6;
				mapattvalues [0] = gi.ToString ();
				mapattvalues [1] = Gardens [gi].MapX.ToString ();
				mapattvalues [2] = Gardens [gi].MapY.ToString ();
				el = fileManager.createXMLElement (xmldoc, "garden", "", mapattnames, mapattvalues);
				mapel.AppendChild (el);
			}
		}

		xmldoc.Save (fileManager.docPath + "/gamedata/mapcoords.xml");
	}

	void InitBoard () {
		// Bounds start inverted (min 9, max 0), so the first field sets all four of them.
		int mini = 9, maxi = 0, minj = 9, maxj = 0;

		for (int i = 0; i < BOARDHF; i++) {
			for (int j = 0; j < BOARDWF; j++) {
				BoardFields [i, j] = null;
				BoardFieldExists [i, j] = false;
				BoardPlusValues [i, j] = 0;
			}
		}

		// Each level field is copied into a new Field, so edits during play leave the level
		// definition untouched.
		for (int f = 0; f < Levels [curlevel].Fields.Count; f++) {
			Field tF = new Field (Levels [curlevel].Fields [f]);
			int i = tF.I;
			int j = tF.J;
			BoardFields [i, j] = tF;
			BoardFieldExists [i, j] = true;

			// Измерение занимаемой площади 
			if (i < mini) {
				mini = i;
			}
			if (i > maxi) {
				maxi = i;
			}
			if (j < minj) {
				minj = j;
			}
			if (j > maxj) {
				maxj = j;
			}

			// Центрирование поля на экране 
			float ancbrddeltax = -(((minj + maxj + 1) * 0.5f) - 4.5f) * FIELDW;
			float ancbrddeltay = (((mini + maxi + 1) * 0.5f) - 4.5f) * FIELDH;
			ancbrddelta = new Vector3 (ancbrddeltax, ancbrddeltay);
			AnchorBoard.transform.localPosition = ancbrdpos + ancbrddelta;
		}

		SetupRandomFlowers ();
	}

	/// <summary>
	/// Cells are visited row by row, so cells above and to the left already hold real flowers when
	/// a random cell is resolved. MatchesInDir also sets matchcontainsswap as a side effect.
	/// </summary>
	void SetupRandomFlowers () {
		for (int i = 0; i < BOARDHF; i++) {
			for (int j = 0; j < BOARDWF; j++) {
				if (BoardFieldExists [i, j]) {
					// FLW_RANDOM marks a cell to be filled with a random flower.
					if (BoardFields [i, j].Flower == (int)FLOWERTYPE.FLW_RANDOM) {
						int tnf = GetNextFlower ();
						// If the drawn flower is not in SpawningFlowers, indnf stays -1. The first
						// retry then steps to index 0.
						int indnf = -1;
						for (int c = 0; c < SpawningFlowers.Length; c++) {
							if (tnf == SpawningFlowers [c]) {
								indnf = c;
								break;
							}
						}
						// Candidates are tried cyclically, starting after the drawn flower. A
						// choice is accepted once neither the vertical nor the horizontal
						// neighbours form two or more equal cells, which would make a line of
						// three. The loop exits only when some spawning flower passes that test.
						while (true) {
							BoardFields [i, j].Flower = tnf;
							if (MatchesInDir (i, j, 0) + MatchesInDir (i, j, 2) < 2 &&
								MatchesInDir (i, j, 1) + MatchesInDir (i, j, 3) < 2) {
								break;
							}
							indnf++;
							indnf %= SpawningFlowers.Length;
							tnf = SpawningFlowers [indnf]; // Только обычные цветы 
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Every cell taking part in a line is added to Matches, so a single line of three adds three
	/// entries. The returned count is cells, not lines.
	/// </summary>
	int CheckForMatches () {
		Matches.Clear ();
		int ret = 0;
		int dsum;
        int i, j;
        for (i = 0; i < BOARDHF; i++) {
			for (j = 0; j < BOARDWF; j++) {
				if (BoardFieldExists [i, j] && BoardFields [i, j].Flower >= 0) {
					for (int d = 0; d < 4; d++)
						BoardMatches[i, j, d] = MatchesInDir(i, j, d);

					dsum = 0;
					// t1 sums the vertical neighbours and t2 the horizontal ones. For example, one
					// equal flower above and one below gives t1 = 2, a line of three, which
					// counts. A single equal neighbour to the left gives t2 = 1, which is ignored.
					// Slot 4 keeps the total.
					int t1 = BoardMatches [i, j, 0] + BoardMatches [i, j, 2];
					int t2 = BoardMatches [i, j, 1] + BoardMatches [i, j, 3];
					if (t1 > 1) dsum += t1;
					if (t2 > 1) dsum += t2;
					BoardMatches [i, j, 4] = dsum;
					if (dsum > 0) {
						Matches.Add(new PosValue(i, j, dsum));
						ret++;
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// The result is the number of consecutive equal-colour cells next to (i,j) in one direction,
	/// not counting (i,j) itself. A start flower that is not mobile returns 0.
	/// </summary>
	int MatchesInDir (int i, int j, int dir) {
		// i, j — координаты проверяемого цветка (заведомо не null) 
		// dir — направление поиска (0 — вверх, далее по часовой) 
        int ret = 0;
        int flw = BoardFields[i, j].Flower;
        if (!FlowerIsMobile(flw))
        {
            return ret;
        }
        int ti = i, tj = j;
		// matchcontainsswap is only ever set to true here, never cleared, so callers must reset it
		// before a scan.
		if (i == swappedcor.i && j == swappedcor.j) matchcontainsswap = true;
        while (true) {
			ti += DIRCORDELTA [dir, 0];
			tj += DIRCORDELTA [dir, 1];
			if (ti < 0 || ti >= BOARDHF || tj < 0 || tj >= BOARDWF || !BoardFieldExists [ti, tj]) {
				break;
			}
			if (FlowerColor (BoardFields [ti, tj].Flower) != FlowerColor (flw)) {
				break;
			}
			ret++;
			if (ti == swappedcor.i && tj == swappedcor.j) matchcontainsswap = true;
        };
        return ret;
    }

    /// <summary>
    /// The colour is the flower value itself, so only identical flower values count as the same
    /// colour.
    /// </summary>
    public int FlowerColor (int flower) {
        return flower;
    }
        
    /// <summary>
    /// Ranges: below 0 gives -1; 0 to REGULARFLOWERS-1 is regular; up to 7 is water; 8 to 11 is
    /// rock; 12 and above is spade. The water range assumes REGULARFLOWERS is at most 8.
    /// </summary>
    public int FlowerSet (int flower) {
		// Соответствует индексации в массиве Flowers 
		if (flower < 0) {
			return -1;
		} else if (flower < REGULARFLOWERS) {
			return FLOWERSET_REGULAR;
		} else if (flower < 8) {
			return FLOWERSET_WATER;
		} else if (flower < 12) {
            return FLOWERSET_ROCK;
        } else {
            return FLOWERSET_SPADE;
        }
    }

	bool FlowerIsMobile (int flower) {
		int flowerset = FlowerSet (flower);
		// FLW_NONE and FLW_RANDOM are accepted explicitly, whatever set their values fall in.
		if (flowerset == FLOWERSET_REGULAR || flowerset == FLOWERSET_WATER || flower == (int)FLOWERTYPE.FLW_NONE || flower == (int)FLOWERTYPE.FLW_RANDOM) {
			return true;
		} else {
			return false;
		}
	}

    /// <summary>
    /// Like the other Create helpers, this builds a new GameObject, attaches the component and
    /// hands every placement argument to its Init.
    /// </summary>
    DKNumber CreateNumber (int maxlen, string sprnamebase, Album album, Vector3 pos
                            , int value = 0, Transform parent = null, float align = -0.5f) {
        GameObject instance = new GameObject ("Number");
        DKNumber num = instance.AddComponent<DKNumber> ();
        num.Init (maxlen, sprnamebase, album, pos, value, parent, align);
        return num;
    }

    DKPrice CreatePrice (string sprnamebase, Album album, Vector3 pos
                        , float value = 0, Transform parent = null, float align = -0.5f) {
        GameObject instance = new GameObject ("Price");
        DKPrice num = instance.AddComponent<DKPrice> ();
        num.Init (sprnamebase, album, pos, value, parent, align);
        return num;
    }

    public DKText CreateText (string text, DKFont font, int charspc, float linespc, Album album, Transform parent
		, Vector3 pos, int pivottype, float pivotx = 0f, float pivoty = 0f) {
		Vector2 pivot;
		// Type 0 pins the top-left corner (pivot x 0, y 1), type 1 the centre, and any other value
		// uses the pivotx and pivoty arguments.
		if (pivottype == 0) {
			pivot = new Vector2 (0f, 1f);
		} else if (pivottype == 1) {
			pivot = new Vector2 (.5f, .5f);
		} else {
			pivot = new Vector2 (pivotx, pivoty);
		}

        GameObject instance = new GameObject ("Text");
        DKText txt = instance.AddComponent<DKText> ();
        // Only the character spacing is scaled by HILOMULT; line spacing passes through unchanged.
        txt.Init(text, font, charspc * HILOMULT, linespc, pivot, pos, album, parent);
        return txt;
    }

    DKTimer CreateTimer(int maxlen, string sprnamebase, Album album, Vector3 pos,
                        int value = 0, Transform parent = null, float align = -0.5f) {
        GameObject instance = new GameObject ("Timer");
        DKTimer num = instance.AddComponent<DKTimer> ();
        num.Init (maxlen, sprnamebase, album, pos, value, parent, align);
        return num;
    }

    public DKButton CreateButton (string label, int width, int height, Vector3 pos, Album album, Transform parent) {
        GameObject instance = new GameObject ("Button");
        DKButton btn = instance.AddComponent<DKButton> ();
        btn.Init (label, width, height, pos, album, parent);
        return btn;
	}

	public DKGameButton CreateGameButton (string fgname, string bgname, Album album, Transform parent, Vector3 pos) {
		GameObject instance = new GameObject ("GameButton " + fgname);
		DKGameButton btn = instance.AddComponent<DKGameButton> ();
		// Parent, unit scale and zero local position are set before Init, so Init starts from a
		// clean transform under the parent.
		btn.transform.parent = parent;
		btn.transform.localScale = SCALEONE;
		btn.transform.localPosition = Vector3.zero;
		btn.Init (fgname, bgname, album, parent, pos);
		return btn;
	}

    public DKSpline CreateSpline (Transform target, List<Vector3> points, float time) {
        GameObject instance = new GameObject ("Spline");
        DKSpline spl = instance.AddComponent<DKSpline> ();
        spl.Init (target, points, time);
        return spl;
    }

	/// <summary>
	/// The loop covers a one-cell ring around the board, so edge pieces can be drawn outside it.
	/// dspBoardBG is offset by +1 to hold indices -1..BOARDHF. bgconf 0-3 are the neighbours up,
	/// right, down and left; 4-7 are the diagonals up-right, down-right, down-left and up-left.
	/// </summary>
	void RebuildBoardBG () {
		bool[] bgconf = new bool[8];
		for (int i = -1; i < BOARDHF + 1; i++) {
			for (int j = -1; j < BOARDWF + 1; j++) {
				bgconf [0] = FieldExists (i - 1, j);
				bgconf [1] = FieldExists (i, j + 1);
				bgconf [2] = FieldExists (i + 1, j);
				bgconf [3] = FieldExists (i, j - 1);
				bgconf [4] = FieldExists (i - 1, j + 1);
				bgconf [5] = FieldExists (i + 1, j + 1);
				bgconf [6] = FieldExists (i + 1, j - 1);
				bgconf [7] = FieldExists (i - 1, j - 1);
				if (FieldExists (i, j)) {
					// Само поле 
					int bgsp;
					// Equal row and column parity picks Field0, so the tiles form a checkerboard.
					if (i % 2 == j % 2)
						bgsp = 0;
					else
						bgsp = 1;
					dspBoardBG [i + 1, j + 1] = SM.CreateSpriteFromAtlas (string.Format ("Field{0}", bgsp), alBoard, AnchorBoard.transform);
					dspBoardBG [i + 1, j + 1].name = string.Format ("spBoardBG[{0},{1}]", i, j);
					dspBoardBG [i + 1, j + 1].SetPosVec (BoardCor2FldPos (i, j));
					dspBoardBG [i + 1, j + 1].SetAlpha (BOARDBGALPHA);
				} else {
					// Или закраина в пустой клетке 
					if (bgconf [0]) {
						// Sprite indices 0-3 are edges facing an existing neighbour. Indices 8-11
						// are added where two adjacent edges meet: 8 for up and right, 9 for right
						// and down, 10 for down and left, 11 for up and left.
						AddBoardBG (i, j, 0);
						if (bgconf [1]) {
							AddBoardBG (i, j, 8);
						}
						if (bgconf [3]) {
							AddBoardBG (i, j, 11);
						}
					}
					if (bgconf [1]) {
						AddBoardBG (i, j, 1);
						if (bgconf [2]) {
							AddBoardBG (i, j, 9);
						}
					}
					if (bgconf [2]) {
						AddBoardBG (i, j, 2);
						if (bgconf [3]) {
							AddBoardBG (i, j, 10);
						}
					}
					if (bgconf [3]) {
						AddBoardBG (i, j, 3);
					}
					// A diagonal piece (4-7) is drawn only when that diagonal neighbour exists and
					// both orthogonal neighbours beside it are empty. Otherwise the edges already
					// cover that corner.
					if (bgconf [4] && !bgconf [0] && !bgconf [1]) {
						AddBoardBG (i, j, 4);
					}
					if (bgconf [5] && !bgconf [1] && !bgconf [2]) {
						AddBoardBG (i, j, 5);
					}
					if (bgconf [6] && !bgconf [2] && !bgconf [3]) {
						AddBoardBG (i, j, 6);
					}
					if (bgconf [7] && !bgconf [3] && !bgconf [0]) {
						AddBoardBG (i, j, 7);
					}
				}
			}
		}

		// Желе 
		for (int i = 0; i < BOARDHF; i++) {
			for (int j = 0; j < BOARDWF; j++) {
				// Jelly sprites are chosen by level, so Jelly 2 draws "Jelly2". Cells with Jelly 0
				// get no sprite.
				if (FieldExists (i, j) && BoardFields [i, j].Jelly > 0) {
					dspBoardFeature [i, j] = SM.CreateSpriteFromAtlas ("Jelly" + BoardFields [i, j].Jelly, alBoard, AnchorBoard.transform);
					dspBoardFeature [i, j].name = string.Format ("Jelly [{0},{1}]", i, j);
					dspBoardFeature [i, j].SetPosVec (BoardCor2FldPos (i, j));
				}
			}
		}
	}

	/// <summary>
	/// The first piece placed in a cell becomes the root sprite, and BoardBGFirst records its
	/// index. Later pieces become its children, positioned by the difference of the two relative
	/// offsets, so they land at the same board position as if placed directly. This relies on
	/// dspBoardBG being null for cells not yet drawn in this pass.
	/// </summary>
	void AddBoardBG (int i, int j, int spind) {
		float pivx = BOARDBGPIVOT [spind, 0];
		float pivy = BOARDBGPIVOT [spind, 1];
		string sprname = string.Format ("BoardOut{0:d2}", spind);
		if (dspBoardBG [i + 1, j + 1] == null) {
			dspBoardBG [i + 1, j + 1] = SM.CreateSpriteFromAtlas (sprname, alBoard, AnchorBoard.transform, 2, pivx, pivy);
			dspBoardBG [i + 1, j + 1].SetPosVec (BoardCor2FldPos (i, j) + BOARDBGRELPOS [spind]);
			dspBoardBG [i + 1, j + 1].name = string.Format ("spBoardBG[{0},{1}]", i, j);
			BoardBGFirst [i + 1, j + 1] = spind;
		} else {
			DKSprite spr = SM.CreateSpriteFromAtlas (sprname, alBoard, dspBoardBG [i + 1, j + 1].transform, 2, pivx, pivy);
			spr.SetPosVec (BOARDBGRELPOS [spind] - BOARDBGRELPOS [BoardBGFirst [i + 1, j + 1]]);
		}
	}

	void RebuildFlowers () {
		for (int i = 0; i < BOARDHF; i++) {
			for (int j = 0; j < BOARDWF; j++) {
				// Old flower sprites are destroyed first, so a rebuild does not stack sprites.
				if (dspFlowers [i, j] != null) {
					SM.DestroySprite (dspFlowers [i, j]);
					dspFlowers [i, j] = null;
				}
			}
		}
		List<sCoord> cobws = new List<sCoord> ();
		scSpider = new sCoord (-1, -1);
		for (int i = 0; i < BOARDHF; i++) {
			for (int j = 0; j < BOARDWF; j++) {
				if (FieldExists (i, j)) {
					int tsp = BoardFields [i, j].Flower;
					// A negative flower still gets a sprite (Flower00) so the cell can hold child
					// overlays. That sprite is disabled below.
					if (tsp < 0) tsp = 0;
					dspFlowers [i, j] = SM.CreateSpriteFromAtlas (string.Format ("Flower{0:d2}", tsp), alFlowers, AnchorBoard.transform);
					dspFlowers [i, j].name = string.Format ("spFlowers[{0},{1}]", i, j);
					dspFlowers [i, j].SetPosVec (BoardCor2FlwPos (i, j));
					if (BoardFields [i, j].Flower >= 0) {
						if (BoardFields [i, j].Greenhouse) {
							dspGreenhouses [i, j] = SM.CreateSpriteFromAtlas ("Greenhouse", alGreenhouses, dspFlowers [i, j].transform);
							dspGreenhouses [i, j].SetAlpha (GREENHOUSEALPHA);
						}
					} else {
						dspFlowers [i, j].Disable ();
						// Cobwebs are drawn only on cells whose flower is negative, and those
						// cells are collected as candidate spider spots.
						if (BoardFields [i, j].Cobweb) {
							dspCobwebs [i, j] = SM.CreateSpriteFromAtlas ("Cobweb", alFlowers, dspFlowers [i, j].transform);
							cobws.Add (new sCoord (i, j));
						}
					}
				}
			}
		}

		// Жуки 
		for (int i = 0; i < BOARDHF; i++) {
			for (int j = 0; j < BOARDWF; j++) {
				if (FieldExists (i, j)) {
					int tsp = BoardFields [i, j].Bug;
					if (tsp > 0) {
						dspBugs [i, j] = SM.CreateSpriteFromAtlas (string.Format ("Bug{0}", tsp), alBugs, AnchorBoard.transform);
						dspBugs [i, j].name = string.Format ("spBugs[{0},{1}]", i, j);
						dspBugs [i, j].SetPosVec (BoardCor2FlwPos (i, j));
						dspBugs [i, j].Disable ();
						// Bug type 3 starts with a BoardQueenBugCnt of 1 in its cell.
						if (tsp == 3) BoardQueenBugCnt [i, j] = 1;
					}
				}
			}
		}

		// Паучок 
		if (cobws.Count > 0) {
			// The integer Random.Range excludes its upper bound, so any cobweb cell can be picked.
			// If there are none, scSpider stays at (-1,-1) and no spider sprite is made.
			scSpider = cobws [UnityEngine.Random.Range (0, cobws.Count)];
			dspSpider = SM.CreateSpriteFromAtlas ("SpiderWalk00", alBugs, AnchorBoard.transform);
			dspSpider.SetPosVec (BoardCor2FlwPos (scSpider.i, scSpider.j));
		}
	}

    int GetNextFlower () {
        // The value from ldNextFlower is used as an index into SpawningFlowers, not as a flower.
        return SpawningFlowers[ldNextFlower.NextValue ()];
	}

	/// <summary>
	/// Out-of-range coordinates return false instead of throwing, which lets RebuildBoardBG probe
	/// the ring around the board.
	/// </summary>
	public bool FieldExists (int i, int j) {
		if (i < 0 || i >= BOARDHF || j < 0 || j >= BOARDWF) {
			return false;
		} else {
			return BoardFieldExists [i, j];
		}
	}

	public bool CutOffFieldExists (int i, int j) {
		if (i < 0 || i >= BOARDHF || j < 0 || j >= BOARDWF) {
			return false;
		} else {
			return BoardCutOffFieldExists [i, j];
		}
	}

	Vector3 BoardCor2FldPos (int i, int j) {
		return BoardCor2FlwPos (i, j);
	}

    /// <summary>
    /// Column 4 and row 4 sit at the anchor origin, and rows grow downward. For example, (0,0) maps
    /// to (-4·FIELDW, 4·FIELDH).
    /// </summary>
    public Vector3 BoardCor2FlwPos (int i, int j) {
		return new Vector3 ((j - 4f) * FIELDW, (4f - i) * FIELDH);
    }

    void UpdateMsOvFld () {
        msovfldi = msovfldj = -1;
		// This gives the pointer's x distance from the left edge of column 0, which lies at -4.5
		// field widths from the anchor, after removing the anchor position and the centring
		// offset, then rounding. The negative check comes before the division because integer
		// division truncates toward zero, so -30/FIELDW would otherwise give column 0. For
		// example, with FIELDW = 80, a distance of 100 gives column 1.
		int msovfldx = Mathf.FloorToInt ((mposw.x / SCALE - ancbrdpos.x - ancbrddelta.x + 4.5f * FIELDW) + 0.5f);
        if (msovfldx >= 0) {
			int msovfldy = Mathf.FloorToInt ((-mposw.y / SCALE + ancbrdpos.y + ancbrddelta.y + 4.5f * FIELDH) + 0.5f);
            if (msovfldy >= 0) {
                msovfldi = msovfldy / FIELDH;
                msovfldj = msovfldx / FIELDW;
				if (msovfldi >= BOARDHF || msovfldj >= BOARDWF) {
                    msovfldi = -1;
                    msovfldj = -1;
                }
            }
        }
    }

    public Vector3 GardenBoardCor2FldPos (int i, int j) {
        // Cell centres sit 2.5 cells from the origin, so (0,0) maps to (-2.5·GARDENFIELDW,
        // 2.5·GARDENFIELDH). The left edge of column 0 is then at -3 widths, which matches
        // GardenUpdateMsOvFld.
        return new Vector3 ((j - 2.5f) * GARDENFIELDW, (2.5f - i) * GARDENFIELDH);
    }

    /// <summary>
    /// Every in-range garden cell exists; only the bounds are checked.
    /// </summary>
    public bool GardenFieldExists (int i, int j) {
        if (i < 0 || i >= GARDENHF || j < 0 || j >= GARDENWF) {
            return false;
        } else {
            return true;
        }
    }

	void GardenUpdateMsOvFld () {
		msovfldi = msovfldj = -1;
		// Unlike the board version, x ignores the anchor, while y adds the garden anchor's local
		// y. The three-cell offset moves the origin to the left and top edge of the grid.
		int msovfldx = Mathf.FloorToInt ((mposw.x / SCALE + 3f * GARDENFIELDW) + 0.5f);
		if (msovfldx >= 0) {
			int msovfldy = Mathf.FloorToInt ((-mposw.y / SCALE + AnchorGardenBoard.transform.localPosition.y + 3f * GARDENFIELDH) + 0.5f);
			if (msovfldy >= 0) {
				msovfldi = msovfldy / GARDENFIELDH;
				msovfldj = msovfldx / GARDENFIELDW;
				if (msovfldi >= GARDENHF || msovfldj >= GARDENWF) {
					msovfldi = -1;
					msovfldj = -1;
				}
			}
		}
	}

	/// <summary>
	/// Disabled sprites never register a hit unless force is set. The test uses the renderer's
	/// world bounds against mposw.
	/// </summary>
	bool MPointerInSprite (DKSprite spr, bool force = false) {
		if (spr.isEnabled () || force) {
			if (spr.m_SR.bounds.Contains (mposw)) {
				return true;
			}
		}
		return false;
	}

	bool MPointerInButton (DKButton btn, bool force = false) {
		return MPointerInSprite (btn.BGSprite, force);
	}

	bool MPointerInGameButton (DKGameButton gbtn, bool force = false) {
		return MPointerInSprite (gbtn.BGSprite, force);
	}

	float HiLo (float value) {
		return value * HILOMULT;
	}

	Vector3 HiLo (Vector3 vin) {
		return vin * HILOMULT;
	}

	public float Round(float value) {
		// Rounds to the nearest integer, halves upward: 2.5 gives 3 and -2.5 gives -2.
		return Mathf.Floor (value + .5f);
	}

	public void Breathe (DKSprite sprite) {
		// The sprite scales back and forth between the two scales in ping-pong mode.
		sprite.Scale (BREATHINGSMALLSCALE, BREATHINGBIGSCALE, BREATHINGDUR, SAEB.SAEB_PINGPONG);
	}

	/// <summary>
	/// The sprite moves horizontally around its current position with decaying swings of 20%, 10%
	/// and 5% of its width, then returns to the start. The durations add up to about 0.42.
	/// </summary>
	void Shake (DKSprite sprite) {
		Vector3 sppos = sprite.transform.localPosition;
		Vector3 dir = new Vector3 (1f, 0f);
		float wid = sprite.m_Width;
		sprite.MoveListAdd (sppos + dir * wid * .2f, .014f);
		sprite.MoveListAdd (sppos - dir * wid * .2f, .1f);
		sprite.MoveListAdd (sppos + dir * wid * .1f, .08f);
		sprite.MoveListAdd (sppos - dir * wid * .1f, .08f);
		sprite.MoveListAdd (sppos + dir * wid * .05f, .07f);
        sprite.MoveListAdd (sppos - dir * wid * .05f, .07f);
        sprite.MoveListAdd (sppos, .01f);
		sprite.MoveListExecute (SAEB.SAEB_STOP);
	}

	void LoadGameParams () {
		XmlDocument xmldoc = new XmlDocument ();
        // Each child element of the resource's root becomes a GameParams entry keyed by element
        // name; a repeated name keeps the last value. Keys that are absent leave the current
        // values, and values that do not parse make Parse throw.
        xmldoc.LoadXml(Resources.Load<TextAsset>("gamedata/gameparams").text);
        if (xmldoc.ChildNodes.Count > 0) {
			XmlNodeList nl = xmldoc.DocumentElement.ChildNodes;
			foreach (XmlNode node in nl) {
				GameParams [node.Name] = node.InnerText;
			}
		}

		string val;
		if (GameParams.TryGetValue ("boardhf", out val)) {
			BOARDHF = int.Parse (val);
		}
		if (GameParams.TryGetValue ("boardwf", out val)) {
			BOARDWF = int.Parse (val);
		}
		if (GameParams.TryGetValue ("fieldw", out val)) {
			// Field sizes, feed acceleration and feed maximum speed are multiplied by HILOMULT.
			// The start speed and the other parameters are stored as read.
			FIELDW = int.Parse (val) * HILOMULT;
		}
		if (GameParams.TryGetValue ("fieldh", out val)) {
			FIELDH = int.Parse (val) * HILOMULT;
		}
        if (GameParams.TryGetValue("maxflowers", out val))
        {
			MAXFLOWERS = int.Parse (val);
		}
		if (GameParams.TryGetValue ("regularflowers", out val)) {
			REGULARFLOWERS = int.Parse (val);
		}
		if (GameParams.TryGetValue ("levelsperstage", out val)) {
			LEVELSPERSTAGE = int.Parse (val);
		}
		if (GameParams.TryGetValue ("musicvolume", out val)) {
			MUSICVOLUME = float.Parse (val);
		}
		if (GameParams.TryGetValue ("boardbgalpha", out val)) {
			BOARDBGALPHA = float.Parse (val);
		}
		if (GameParams.TryGetValue ("swapdur", out val)) {
			SWAPDUR = float.Parse (val);
		}
		if (GameParams.TryGetValue ("aftermatchpause", out val)) {
			AFTERMATCHPAUSE = float.Parse (val);
		}
		if (GameParams.TryGetValue ("feedstartspeed", out val)) {
			FEEDSTARTSPEED = float.Parse (val);
		}
		if (GameParams.TryGetValue ("feedacceleration", out val)) {
			FEEDACCELERATION = float.Parse (val) * HILOMULT;
		}
		if (GameParams.TryGetValue ("feedmaxspeed", out val)) {
			FEEDMAXSPEED = float.Parse (val) * HILOMULT;
		}
		if (GameParams.TryGetValue ("feedfloweralphadistmult", out val)) {
			FEEDFLOWERALPHADISTMULT = float.Parse (val);
		}
		if (GameParams.TryGetValue ("musfadedur", out val)) {
			MUSFADEDUR = float.Parse (val);
		}
		if (GameParams.TryGetValue ("gardenhf", out val)) {
			GARDENHF = int.Parse (val);
		}
		if (GameParams.TryGetValue ("gardenwf", out val)) {
            GARDENWF = int.Parse (val);
        }
		if (GameParams.TryGetValue ("gardennumtools", out val)) {
			GARDENNUMTOOLS = int.Parse (val);
		}
	}

	void LoadGame () {
		XmlDocument xmldoc = fileManager.loadXMLFile (fileManager.docPath, "gamedata", "save", "xml", "plaintext");
        if (xmldoc.ChildNodes.Count > 0)
        {
			// GameSave is never cleared here, so entries from an earlier load remain unless the
			// file overwrites them. With no nodes, every value below falls back to its default.
			XmlNodeList nl = xmldoc.DocumentElement.ChildNodes;
			foreach (XmlNode node in nl) {
				GameSave [node.Name] = node.InnerText;
			}
		}

		// По умолчанию 
		nextlevel = 1;

		string val;
		if (GameSave.TryGetValue("nextlevel", out val)) {
            nextlevel = int.Parse(val);
        }
        // Play resumes at the saved next level.
        curlevel = nextlevel;
        nextgarden = 0;
        if (GameSave.TryGetValue("nextgarden", out val)) {
            nextgarden = int.Parse(val);
        }

        musicon = true;
		if (GameSave.TryGetValue ("musicon", out val)) {
			// bool.Parse accepts the "True" and "False" text written by bool.ToString in SaveGame.
			musicon = bool.Parse (val);
		}
		sfxon = true;
		if (GameSave.TryGetValue ("sfxon", out val)) {
			sfxon = bool.Parse (val);
		}
		gamecompletedshown = false;
		if (GameSave.TryGetValue ("gamecompletedshown", out val)) {
			gamecompletedshown = bool.Parse (val);
		}
		for (int i = 0; i < NUMHTPPAGES; i++) {
			htpshown [i] = false;
			// Page keys use two digits (htp03shown) and level keys three (lst007, lsc007),
			// matching SaveGame.
			if (GameSave.TryGetValue (string.Format ("htp{0:d2}shown", i), out val)) {
				htpshown [i] = bool.Parse (val);
			}
		}

		for (int i = 0; i < levelstars.Length; i++) {
			levelstars[i] = 0;
			if (GameSave.TryGetValue (string.Format ("lst{0:d3}", i), out val)) {
				levelstars[i] = int.Parse (val);
			}
		}

		for (int i = 0; i < levelscores.Length; i++) {
			levelscores [i] = 0;
			if (GameSave.TryGetValue (string.Format ("lsc{0:d3}", i), out val)) {
				levelscores [i] = int.Parse (val);
			}
		}
	}

	/// <summary>
	/// Each value becomes its own child element under "save", with names identical to the keys
	/// LoadGame looks up. The whole file gamedata/save.xml is overwritten.
	/// </summary>
	void SaveGame () {
		XmlDocument xmldoc = new XmlDocument ();
		XmlElement gameel = fileManager.createXMLElement (xmldoc, "save", "");
		xmldoc.AppendChild (gameel);
		gameel.AppendChild (fileManager.createXMLElement (xmldoc, "nextlevel", nextlevel.ToString ()));
		gameel.AppendChild (fileManager.createXMLElement (xmldoc, "nextgarden", nextgarden.ToString ()));
		gameel.AppendChild (fileManager.createXMLElement (xmldoc, "musicon", musicon.ToString ()));
		gameel.AppendChild (fileManager.createXMLElement (xmldoc, "sfxon", sfxon.ToString ()));
		gameel.AppendChild (fileManager.createXMLElement (xmldoc, "gamecompletedshown", gamecompletedshown.ToString ()));

		for (int i = 0; i < NUMHTPPAGES; i++) {
			gameel.AppendChild (fileManager.createXMLElement (xmldoc, string.Format ("htp{0:d2}shown", i), htpshown [i].ToString ()));
		}

		for (int i = 0; i < levelstars.Length; i++) {
			gameel.AppendChild (fileManager.createXMLElement (xmldoc, string.Format ("lst{0:d3}", i), levelstars [i].ToString ()));
		}

		for (int i = 0; i < levelscores.Length; i++) {
			gameel.AppendChild (fileManager.createXMLElement (xmldoc, string.Format ("lsc{0:d3}", i), levelscores [i].ToString ()));
		}

		xmldoc.Save (fileManager.docPath + "/gamedata/save.xml");
	}

	/// <summary>
	/// The number is divided by ten digitind times, then the last digit is taken. For example,
	/// GetDigit(4725, 2) goes 472, then 47, and returns 7. A negative number yields a negative
	/// digit, because % keeps the sign of the dividend.
	/// </summary>
	int GetDigit (int number, int digitind) {
		if (digitind == 0)
			return number % 10;
		for (int i = 0; i < digitind; i++)
			number = number / 10;
		number = number % 10;
		return number;
	}
}
