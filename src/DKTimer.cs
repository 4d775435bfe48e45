/*
 * Shows a clock-style timer as a row of digit sprites taken from an atlas by name, a base name
 * plus a digit character or plus "Colon". Init builds five sprites for a maximum length of 4 or
 * eight for 6, with colons in fixed slots. Every change to Value, Position or scale goes through
 * UpdateTimer. In the four-length layout, UpdateTimer picks each digit's sprite from the formatted
 * minutes and seconds and lays the row out from left to right. The digit sprites are parented to
 * the given parent rather than to this object, so scale and visibility are applied to each one
 * directly.
 */
using UnityEngine;

public class DKTimer : MonoBehaviour {
    private int m_value;
    private int m_maxlen;
    private int m_len;
    private string m_sprnamebase;
    private string m_textsec;
    private string m_textmin;
    private string m_texthour;
    private Vector3 m_pos;
    private DKSprite[] m_Digits;
	
	private float m_scale;
	private float m_align;
	
    public int Value {
        get {
            return m_value;
        }
        set {
			// Negative values are stored as 0, and each assignment redraws the digits.
			if( value < 0 ){
				m_value = 0;
			}else{
				m_value = value;
			}
            UpdateTimer();
        }
    }
	
    public Vector3 Position {
        get {
            return m_pos;
        }
        set {
            m_pos = value;
            UpdateTimer();
        }
    }
	
	public int MaxLen {
		get {
			return m_maxlen;
		}
	}
    public void Init(int maxlen, string sprnamebase, Album album, Vector3 pos, int value = 0, Transform parent = null, float align = -0.5f) {
        m_maxlen = maxlen;
        m_sprnamebase = sprnamebase;
        m_pos = pos;
        m_value = value;
        m_align = align;
		
		m_scale = 1.0f;
		transform.parent = parent;
		transform.localPosition = pos;
		transform.localScale = new Vector3(m_scale, m_scale);
        // Only maxlen 4 (five slots, mm:ss) and 6 (eight slots with colons at 2 and 5) allocate
        // digits. Any other value leaves m_len at 0, so the loops do nothing.
        if (m_maxlen == 4) {
                m_len = 5;
            m_Digits = new DKSprite[m_len];
        } else if (m_maxlen == 6) {
            m_len = 8;
            m_Digits = new DKSprite[m_len];
        }
        for (int i = 0; i < m_len; i++) {
            // Every slot starts as the 0 sprite; the colon slots are switched after this loop.
            m_Digits[i] = SM.CreateSpriteFromAtlas(sprnamebase + "0", album, parent);
            m_Digits[i].name = "Timer Digit " + i;
        }

        if (m_maxlen == 4) {
            m_Digits[2].SetSprite(sprnamebase + "Colon");
        } else if (m_maxlen == 6) {
            m_Digits[2].SetSprite(sprnamebase + "Colon");
            m_Digits[5].SetSprite(sprnamebase + "Colon");
        }
        UpdateTimer();
    }

    private int sec;
    private int min;
    private int hour;
    public void UpdateTimer() {
        if (m_maxlen == 4) {
            // Seconds past the minute and whole minutes, each zero-padded to two digits: a value
            // of 125 gives "02" and "05", drawn as 0 2 : 0 5.
            sec = m_value % 60;
            min = m_value / 60;
                m_textsec = string.Format("{0:d2}", sec);
                m_textmin = string.Format("{0:d2}", min);

            // poff totals the unscaled widths of all five slots for the alignment shift below.
            float poff = 0;
            m_Digits[0].SetSprite(m_sprnamebase + m_textmin[0]);
            poff += m_Digits[0].m_Width;

            m_Digits[1].SetSprite(m_sprnamebase + m_textmin[1]);
            poff += m_Digits[1].m_Width;

            // The colon slot keeps its sprite, but its width still counts toward the row.
            poff += m_Digits[2].m_Width;

            m_Digits[3].SetSprite(m_sprnamebase + m_textsec[0]);
            poff += m_Digits[3].m_Width;

            m_Digits[4].SetSprite(m_sprnamebase + m_textsec[1]);
            poff += m_Digits[4].m_Width;

                // An align of -0.5 shifts the start left by half the total width, which centres
                // the row on m_pos. Each digit is placed at the middle of its own width, rounded
                // so it stays on whole pixels.
                Vector3 pp = (m_pos) + new Vector3(GameController.Instance.Round(poff * m_align * m_scale), 0);
                // With digit widths 10, a colon width of 4 and scale 1, poff is 44 and the row
                // starts 22 left of m_pos, so the centres land at -17, -7, 0, 7 and 17.
                for (int j = 0; j < m_len; j++) {
                    pp += new Vector3(GameController.Instance.Round(m_Digits[j].m_Width * 0.5f * m_scale), 0);
                    m_Digits[j].SetPosVec(pp);
                    pp += new Vector3(GameController.Instance.Round(m_Digits[j].m_Width * 0.5f * m_scale), 0);
                }
        } else if (m_maxlen == 6) {
        }
    }
    public void Enable () {
        for (int i = 0; i < m_len; i++) {
            if (m_Digits[i] != null) {
                m_Digits[i].Enable();
            }
        }
    }
    
    public void Disable () {
        for (int i = 0; i < m_len; i++) {
            if (m_Digits[i] != null) {
                m_Digits[i].Disable();
            }
        }
    }
    
    public void SetMaterial(Material mat) {
        for (int i = 0; i < m_len; i++) {
            if (m_Digits[i] != null) {
                // Sets the renderer's shared material directly instead of going through DKSprite.
                m_Digits[i].GetComponent<Renderer>().sharedMaterial = mat;
            }
        }
    }
	
	public void SetColor(Color col) {
		for (int i = 0; i < m_len; i++) {
            if (m_Digits[i] != null) {
                m_Digits[i].SetColor(col);
            }
        }
	}
	
	public void SetAlpha(float alpha) {
		for (int i = 0; i < m_len; i++) {
            if (m_Digits[i] != null) {
                m_Digits[i].SetAlpha(alpha);
            }
        }
	}
	
	/// <summary>
	/// UpdateTimer multiplies spacing by m_scale, so the row is laid out again after each digit
	/// gets the new master scale.
	/// </summary>
	public void SetScale(float scale) {
		m_scale = scale;
		transform.localScale = new Vector3(m_scale, m_scale);
		for (int i = 0; i < m_len; i++) {
            if (m_Digits[i] != null) {
                m_Digits[i].SetMasterScale(new Vector3(scale, scale));
            }
        }
		UpdateTimer();
	}
    
    public void Destroy () {
        // The live digit sprites are released, then the object itself.
        for (int i = 0; i < m_len; i++) {
            if (m_Digits[i] != null) {
                SM.DestroySprite(m_Digits[i]);
                m_Digits[i] = null;
            }
        }
        Destroy(this.gameObject);
    }
    /// <summary>
    /// Drops the references to the digits without destroying the sprites, so later Enable, Disable
    /// or Destroy calls skip them.
    /// </summary>
    public void Free()
    {
        for (int i = 0; i < m_len; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i] = null;
            }
        }
    }
}
