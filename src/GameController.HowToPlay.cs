/*
 * Builds and tears down the pages of the how-to-play popup, and runs the countdown that opens
 * garden mode. InitHTPPage reads htpcurpage and places that page's title, text and image elements
 * on the popup background. FreeHTPPage destroys them and clears their slots, so it should run
 * before the next page is built. FrameMove_Garden dispatches on the garden substate ss. Its
 * prepare step is a phase machine, timed by gptimer and dt, that shows Ready, then 3, 2, 1, then
 * Go, and then passes control to the normal state.
 */
using UnityEngine;

public partial class GameController : MonoBehaviour {
	//--------------------------
	// HTP Page
	//--------------------------
	void AddHTPTitle(int idx, int size, float y) {
		// The string comes from HTPTITLE[htpcurpage, idx], and y is multiplied by HILOMULT. A y of
		// 290 lands at 290 * HILOMULT above the popup's centre.
		dtxHTPTitle[idx] = CreateText(HTPTITLE[htpcurpage, idx], GameFont2, size, 1.0f, alPopUp, dspPopUpBG.transform, new Vector3(0, y) * HILOMULT, 1, 0, 0);
		dtxHTPTitle[idx].SetMasterScale(SCALEONE * HTPTITLESCALE);
	}

	void AddHTPText(int idx, float y, float size = 1.0f) {
		dtxHTPText[idx] = CreateText(HTPTEXT[htpcurpage, idx], GameFont2, 1, size, alPopUp, dspPopUpBG.transform, new Vector3(0, y) * HILOMULT, 1, 0, 0);
		dtxHTPText[idx].SetMasterScale(SCALEONE * HTPTEXTSCALE);
	}

	void AddHTPImage(int idx, float y, float scale) {
		// The atlas name is built from the page and the slot. Page 3, slot 1 gives "HTPImage03_1",
		// so an image with that name must exist for every page and slot used below.
		dspHTPImage[idx] = SM.CreateSpriteFromAtlas(string.Format("HTPImage{0:d2}_{1}", htpcurpage, idx), alPopUp, dspPopUpBG.transform, 1, 0, 0);
		dspHTPImage[idx].SetPosVec(new Vector3(0, y) * HILOMULT);
		dspHTPImage[idx].SetMasterScale(SCALEONE * scale);
	}

	/// <summary>
	/// Pages 0 to 13 each have a hand-tuned layout. They use title slots 0 and 1, text slots 0 to 2
	/// and image slots 0 and 1. Any other page index adds no elements but still sets the arrows.
	/// </summary>
	void InitHTPPage() {
		if (htpcurpage == 0) {
			AddHTPTitle(0, 2, 290);
			AddHTPText(0, 140);
			AddHTPImage(0, 0, 2.0f);
			AddHTPText(1, -165);
		} else if (htpcurpage == 1) {
			AddHTPTitle(0, 2, 290);
			AddHTPText(0, 150);
			AddHTPImage(0, 24, 2.0f);
			AddHTPText(1, -110);
			AddHTPImage(1, -230, 2.0f);
		} else if (htpcurpage == 2) {
			AddHTPTitle(0, 2, 290);
			AddHTPText(0, 170);
			AddHTPImage(0, 62, 1.6f);
			AddHTPText(1, -130);
			AddHTPImage(1, -300, 1.6f);
		} else if (htpcurpage == 3) {
			AddHTPTitle(0, 2, 265);
			AddHTPText(0, 88);
			AddHTPImage(0, -95, 2.0f);
		} else if (htpcurpage == 4) {
			AddHTPTitle(0, 2, 265);
			AddHTPText(0, 95);
			AddHTPImage(0, 0, 2.0f);
			AddHTPText(1, -105);
		} else if (htpcurpage == 5) {
			AddHTPTitle(0, 2, 265);
			AddHTPText(0, 95);
			AddHTPImage(0, -70, 2.0f);
		} else if (htpcurpage == 6) {
			AddHTPTitle(0, 2, 290);
			AddHTPText(0, 0);
			AddHTPImage(0, -310, 1.3f);
		} else if (htpcurpage == 7) {
			AddHTPTitle(0, 2, 265);
			AddHTPText(0, 90);
			AddHTPImage(0, -176, 2.0f);
		} else if (htpcurpage == 8) {
			AddHTPTitle(0, 2, 265);
			AddHTPText(0, 85);
			AddHTPImage(0, -205, 2.0f);
		} else if (htpcurpage == 9) {
			AddHTPTitle(0, 2, 300);
			AddHTPText(0, 180);
			AddHTPImage(0, 50, 1.2f);
			AddHTPText(1, -90);
			AddHTPImage(1, -235, 1.2f);
			AddHTPText(2, -340);
		} else if (htpcurpage == 10) {
			AddHTPTitle(0, 2, 300);
			AddHTPText(0, 170);
			AddHTPImage(0, 10, 1.2f);
			AddHTPText(1, -125);
			AddHTPImage(1, -235, 1.2f);
			AddHTPText(2, -330, 0.9f);
		} else if (htpcurpage == 11) {
			AddHTPTitle(0, 2, 290);
			AddHTPText(0, 200);
			AddHTPImage(0, 80, 1.2f);
			AddHTPTitle(1, 1, -45);
			AddHTPText(1, -150);
			AddHTPImage(1, -290, 1.2f);
		} else if (htpcurpage == 12) {
			AddHTPTitle(0, 2, 290);
			AddHTPText(0, 180);
			AddHTPImage(0, 30, 1.2f);
			AddHTPTitle(1, 2, -85);
			AddHTPText(1, -170);
			AddHTPImage(1, -295, 1.2f);
		} else if (htpcurpage == 13) {
			AddHTPTitle(0, 2, 265);
			AddHTPText(0, 70);
			AddHTPImage(0, -210, 2.0f);
		}

		// Both arrows are reset on every page, then only the first page and the last page swap in
		// the ghost sprite.
		dspHTPArrowLeft.SetSprite("HTPArrowLeft");
		// The left arrow takes its ghost sprite only on page 0. The right arrow takes its ghost
		// sprite only on page NUMHTPPAGES - 1.
		if (htpcurpage == 0) {
			dspHTPArrowLeft.SetSprite("HTPArrowLeftGhost");
		}
		dspHTPArrowRight.SetSprite("HTPArrowRight");
		if (htpcurpage == NUMHTPPAGES - 1) {
			dspHTPArrowRight.SetSprite("HTPArrowRightGhost");
		}
	}
	
	
	/// <summary>
	/// Loops over 2 title, 3 text and 3 image slots. The null checks let it clear a page that
	/// filled fewer slots. Setting each slot to null makes a second call do nothing.
	/// </summary>
	void FreeHTPPage() {
		for (int i = 0; i < 2; i++) {
			if (dtxHTPTitle[i] != null) {
				dtxHTPTitle[i].Destroy();
				dtxHTPTitle[i] = null;
			}
		}
		for (int i = 0; i < 3; i++) {
			if (dtxHTPText[i] != null) {
				dtxHTPText[i].Destroy();
				dtxHTPText[i] = null;
			}
		}
		for (int i = 0; i < 3; i++) {
			if (dspHTPImage[i] != null) {
				SM.DestroySprite(dspHTPImage[i]);
				dspHTPImage[i] = null;
			}
		}
	}

	//--------------------------
	// Garden Mode
	//--------------------------
	void FrameMove_Garden() {
		// Any other substate leaves this frame untouched.
		if (ss == SS.SS_GARDEN_PREPARE) {
			FrameMove_Garden_Prepare();
		} else if (ss == SS.SS_GARDEN_NORMAL) {
			FrameMove_Garden_Normal();
		} else if (ss == SS.SS_GARDEN_TIMEUP) {
			FrameMove_Garden_TimeUp();
		} else if (ss == SS.SS_GARDEN_COMPLETED) {
			FrameMove_Garden_Completed();
		}
	}

	void FrameMove_Garden_Prepare() {
		if (phase == 0) {
			// When editing the garden, phase 8 is reached at once, so there is no countdown.
			if (gardenedit) {
				phase = 8;
				return;
			}
			
			// The full intro is a 0.7 s pause, 1.0 s of Ready, 1.0 s for each of the digits 3, 2
			// and 1, and 0.5 s of Go, about 5.2 s in all.
			gptimer = 0.7f;
			phase ++;
		} else if (phase == 1) {
			// Each timed phase subtracts dt and moves on once gptimer reaches zero or below. Any
			// overshoot is dropped when the timer is next set.
			gptimer -= dt;
			if (gptimer <= 0) {
				phase ++;
			}
		} else if (phase == 2) {
			dspGardenMessage = SM.CreateSpriteFromAtlas("GardenMsgReady", alGarden, AnchorGardenBoard.transform, 1, 0, 0);
			gptimer = 1.0f;
			phase ++;
		} else if (phase == 3) {
			gptimer -= dt;
			if (gptimer <= 0) {
				SM.DestroySprite(dspGardenMessage);
				// Phase 3 spawns digit 3, phase 4 spawns digit 2 and phase 5 spawns digit 1. Each
				// starts at zero scale, carries a CountDownNumber component and is named
				// "nCountDown". None of them is stored in a field.
				DKNumber number = CreateNumber(1, "Digit_Needed_", alGarden, Vector3.zero, 3, AnchorGardenBoard.transform, -0.5f);
				number.name = "nCountDown";
				number.SetScale(Vector3.zero);
				number.gameObject.AddComponent<CountDownNumber>();
				gptimer = 1.0f;
				phase ++;
			}
		} else if (phase == 4) {
			gptimer -= dt;
			if (gptimer <= 0) {
				SM.DestroySprite(dspGardenMessage);
				DKNumber number = CreateNumber(1, "Digit_Needed_", alGarden, Vector3.zero, 2, AnchorGardenBoard.transform, -0.5f);
				number.name = "nCountDown";
				number.SetScale(Vector3.zero);
				number.gameObject.AddComponent<CountDownNumber>();
				gptimer = 1.0f;
				phase ++;
			}
		} else if (phase == 5) {
			gptimer -= dt;
			if (gptimer <= 0) {
				SM.DestroySprite(dspGardenMessage);
				DKNumber number = CreateNumber(1, "Digit_Needed_", alGarden, Vector3.zero, 1, AnchorGardenBoard.transform, -0.5f);
				number.name = "nCountDown";
				number.SetScale(Vector3.zero);
				number.gameObject.AddComponent<CountDownNumber>();
				gptimer = 1.0f;
				phase ++;
			}
		} else if (phase == 6) {
			gptimer -= dt;
			if (gptimer <= 0) {
				dspGardenMessage = SM.CreateSpriteFromAtlas("GardenMsgGo", alGarden, AnchorGardenBoard.transform, 1, 0, 0);
				gptimer = 0.5f;
				phase ++;
			}
		} else if (phase == 7) {
			gptimer -= dt;
			if (gptimer <= 0) {
				SM.DestroySprite(dspGardenMessage);
				// Cleared after the Go sprite is destroyed, so the field no longer refers to a
				// destroyed sprite.
				dspGardenMessage = null;
				phase ++;
			}
		} else if (phase == 8) {
			GardenSetMarker();
			dspGardenSelectMarker.Enable();
			// Pulses the marker between SCALEONE and 1.2 times SCALEONE in ping-pong mode before
			// play begins.
			dspGardenSelectMarker.Scale(SCALEONE, SCALEONE * 1.2f, BTNJUMPPARTDUR, ENUM.SAEB.SAEB_PINGPONG1);
			phase ++;
		} else if (phase == 9) {
			// Waits for m_Scaling to clear before starting Breathe. Phase is reset to 0 so the
			// normal state's own phases start from the beginning.
			if (!dspGardenSelectMarker.m_Scaling) {
				Breathe(dspGardenSelectMarker);
				ss = SS.SS_GARDEN_NORMAL;
				phase = 0;
			}
		}
	}
}
