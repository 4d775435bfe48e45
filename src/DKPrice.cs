/*
 * Draws a price as a row of six sprites taken from one atlas: a dollar sign, up to two
 * whole-dollar digits, a dot and two cents digits. Init creates the sprites. Every change to
 * value, position or scale then runs UpdatePrice, which swaps sprite names and lays the row out
 * again around the stored position. Init must run before Value, Position or SetScale are set,
 * because UpdatePrice reads the digit array. Enable and Disable skip the slot that a one-digit
 * price leaves hidden.
 */
using UnityEngine;

public class DKPrice : MonoBehaviour
{
    float m_value;
    string m_sprnamebase;
    Vector3 m_pos;
    DKSprite[] m_Digits;
    float m_scale;
    float m_align;
    /// <summary>
    /// First slot that is in use: 1 when the dollar part has a single digit and slot 0 is hidden,
    /// otherwise 0.
    /// </summary>
    int startind;

    #region Properties
    public float Value
    {
        get
        {
            return m_value;
        }

        set
        {
            // Negative prices are clamped to zero, so the format never receives a minus sign.
            if (value < 0)
                m_value = 0;
            else
                m_value = value;
            UpdatePrice();
        }
    }

    public Vector3 Position
    {
        get
        {
            return m_pos;
        }

        set
        {
            m_pos = value;
            UpdatePrice();
        }
    }
    #endregion

    #region Public API
    public void Init(string sprnamebase, Album album, Vector3 pos, float value = 0, Transform parent = null, float align = -0.5f)
    {
        m_sprnamebase = sprnamebase;
        m_pos = pos;
        m_value = value;
        m_align = align;
        m_scale = 1f;
        transform.parent = parent;
        transform.localPosition = pos;
        transform.localScale = new Vector3(m_scale, m_scale);

        m_Digits = new DKSprite[6];
        for (int i = 0; i < 6; i++)
        {
            // Every slot starts as the "0" sprite and is re-named at once by the UpdatePrice call
            // below.
            m_Digits[i] = SM.CreateSpriteFromAtlas(sprnamebase + "0", album, parent);
            m_Digits[i].name = "Price Digit " + i;
        }

        UpdatePrice();
    }

    public void UpdatePrice()
    {
        // The price becomes whole cents with at least four digits, so 3.5 gives "0350" and 12.34
        // gives "1234".
        string val = string.Format("{0:d4}", (int)GameController.Instance.Round(m_value * 100));
        float offset = 0;
        startind = 0;
        // A leading zero shifts the row one slot right: "0350" shows as "$3.50" in slots 1 to 5.
        if (val[0] == '0')
        {
            startind = 1;
            m_Digits[0].Disable();
            m_Digits[1].SetSprite(m_sprnamebase + "Dollar");
            offset += m_Digits[1].m_Width;
            m_Digits[2].SetSprite(m_sprnamebase + val[1]);
            offset += m_Digits[2].m_Width;
        }
        else
        {
            // The dollar slot comes back only while the price is shown.
            if (m_Digits[1].isEnabled()) m_Digits[0].Enable();
            m_Digits[0].SetSprite(m_sprnamebase + "Dollar");
            offset += m_Digits[0].m_Width;
            m_Digits[1].SetSprite(m_sprnamebase + val[0]);
            offset += m_Digits[1].m_Width;
            m_Digits[2].SetSprite(m_sprnamebase + val[1]);
            offset += m_Digits[2].m_Width;
        }
        m_Digits[3].SetSprite(m_sprnamebase + "Dot");
        offset += m_Digits[3].m_Width;
        m_Digits[4].SetSprite(m_sprnamebase + val[2]);
        offset += m_Digits[4].m_Width;
        m_Digits[5].SetSprite(m_sprnamebase + val[3]);
        offset += m_Digits[5].m_Width;

        //set digit positions based on align
        Vector3 cursor = m_pos + new Vector3(GameController.Instance.Round(offset * m_align * m_scale), 0);
        for (int i = startind; i < 6; i++)
        {
            // Each sprite is placed at its own centre, half its width past the cursor, and the
            // cursor then moves past the sprite's other half.
            cursor += new Vector3(GameController.Instance.Round(m_Digits[i].m_Width * 0.5f * m_scale), 0);
            m_Digits[i].SetPosVec(cursor);
            cursor += new Vector3(GameController.Instance.Round(m_Digits[i].m_Width * 0.5f * m_scale), 0);
        }
    }

    public void Enable()
    {
        // Starting at startind keeps a hidden slot 0 hidden when the whole price is shown again.
        for (int i = startind; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i].Enable();
            }
        }
    }
    public void Disable()
    {
        for (int i = startind; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i].Disable();
            }
        }
    }

    public void SetMaterial(Material mat)
    {
        for (int i = 0; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i].renderer.sharedMaterial = mat;
            }
        }
    }

    public void SetColor(Color col)
    {
        for (int i = 0; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i].SetColor(col);
            }
        }
    }

    public void SetAlpha(float alpha)
    {
        for (int i = 0; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i].SetAlpha(alpha);
            }
        }
    }

    /// <summary>
    /// The row is laid out again because the gaps between sprites depend on m_scale.
    /// </summary>
    public void SetScale(float scale)
    {
        m_scale = scale;
        transform.localScale = new Vector3(m_scale, m_scale);
        for (int i = 0; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i].SetMasterScale(new Vector3(scale,scale));
            }
        }
        UpdatePrice();
    }

    public void Destroy()
    {
        // The live digit sprites are released, then the object itself.
        for (int i = 0; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                SM.DestroySprite(m_Digits[i]);
                m_Digits[i] = null;
            }
        }
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Only the references are cleared here; unlike Destroy, this leaves the sprites and this
    /// object in place.
    /// </summary>
    public void Free()
    {
        for (int i = 0; i < 6; i++)
        {
            if (m_Digits[i] != null)
            {
                m_Digits[i] = null;
            }
        }
    }

    #endregion

}
