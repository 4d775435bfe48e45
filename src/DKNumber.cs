/*
 * Shows a non-negative integer as a row of digit sprites. There are maxlen slots, and each slot
 * uses the atlas sprite named sprnamebase plus the digit character. Digits fill the rightmost
 * slots, and the row is laid out so that its start sits at align times its total width. The
 * transform scale is the product of master scale and scale. Jump runs a two-phase pop in Update:
 * scale goes from 0 to 1.2 over 0.2 s, then back to 1 over 0.1 s. m_phase -1 means idle.
 */
using UnityEngine;

public class DKNumber : MonoBehaviour
{
	private float m_jumpingscale = 1.2f; // ジャンピングでスケールアップする際の「最大」スケール

	private int m_value;
	private int m_maxlen;
	private int m_len;
	private string m_sprnamebase;
	private string m_text;
	private Vector3 m_pos;
	private DKSprite[] m_Digits;
	private Vector3 m_masterscale;
	private Vector3 m_scale;

	private float m_jumpingdscale;
	private float m_jumpingtimer;
	private float m_jumpingtime;

	private float m_align;
	private int m_phase;

	public Vector3 curpos;

	/// <summary>
	/// Negative values are clamped to 0, and every set redraws the digits.
	/// </summary>
	public int Value { get{ return m_value; } set { if (value<0){m_value=0;} else {m_value=value;}
			UpdateNumber();}}
	public Vector3 Position { get { return m_pos; } set { m_pos=value; UpdateNumber(); }}
	public int MaxLen { get { return m_maxlen; } }
	/// <summary>
	/// Creates all maxlen digit sprites, each showing digit 0, before the first layout. Init must
	/// run before any other member, since each of them reads m_Digits.
	/// </summary>
	public void Init(int maxlen,string sprnamebase, Album album, Vector3 pos, int value=0, Transform parent=null, float align=-0.5f)
	{
		m_maxlen = maxlen;
		m_sprnamebase = sprnamebase;
		m_pos = pos;
		m_value = value;
		m_align = align;
		m_masterscale = m_scale = Vector3.one;
		m_phase = -1;
		this.transform.parent = parent;
		this.transform.localPosition = pos;
		this.transform.localScale = m_scale;
		m_Digits =  new DKSprite[maxlen];
		for (int i=0;i<maxlen;++i)
		{
			m_Digits[i] = SM.CreateSpriteFromAtlas(sprnamebase+0, album, this.transform);
			m_Digits[i].name = "Number Digit " + i;
		}
		UpdateNumber();
	}

	public void UpdateNumber()
	{
		int i;
		int j;
		float len = 0;
		m_text = m_value.ToString();
		m_len = m_text.Length;

		j = m_len-1;
		// Walks the slots from right to left while j walks the text from its last character. For
		// example, maxlen 4 and value 57 put '7' in slot 3 and '5' in slot 2, and slots 0 and 1
		// are disabled.
		for (i=m_maxlen-1;i>=0;--i)
		{
			if (j>=0)
			{
				m_Digits[i].Enable();
				m_Digits[i].SetSprite(m_sprnamebase+m_text[j]);
				len += m_Digits[i].m_Width;
			}
			else
			{
				m_Digits[i].Disable();
			}
			--j;
		}

		// With align -0.5 the row is centred. For example, two digits each 20 wide give len 40, so
		// the row starts at -20 and the digits are centred at -10 and 10.
		curpos = new Vector3(GameController.Instance.Round(len * m_align), 0);
		// Positions only the enabled slots, from maxlen - m_len to the end, stepping by half a
		// width on each side of each digit.
		for (i=m_maxlen-m_len;i<m_maxlen;++i)
		{
			curpos += new Vector3(GameController.Instance.Round(m_Digits[i].m_Width * 0.5f), 0);
			m_Digits[i].SetPosVec(curpos);
			curpos += new Vector3(GameController.Instance.Round(m_Digits[i].m_Width * 0.5f), 0);
		}
	}

	public void Enable()
	{
		// Turns on only the m_len rightmost slots, so unused leading slots stay hidden. Disable,
		// by contrast, turns off every slot.
		for (int i=m_maxlen-1;i>m_maxlen-1-m_len;--i)
		{
			if (m_Digits[i]!=null) 
			{
				m_Digits[i].Enable();
			}
		}
	}

	public void Disable()
	{
		for (int i=0;i<m_maxlen;++i)
		{
			if (m_Digits[i]!=null) 
			{
				m_Digits[i].Disable();
			}
		}
	}

	public void SetMaterial(Material mat)
	{
		for (int i=0;i<m_maxlen;++i)
		{
			if (m_Digits[i]!=null) 
			{
				// Writes the renderer's shared material directly rather than going through a
				// DKSprite method.
				m_Digits[i].renderer.sharedMaterial = mat;
			}
		}
	}

	public void SetColor(Color col)
	{
		for (int i=0;i<m_maxlen;++i)
		{
			if (m_Digits[i]!=null) 
			{
				m_Digits[i].SetColor(col);
			}
		}
	}

	public void SetAlpha(float alpha)
	{
		for (int i=0;i<m_maxlen;++i)
		{
			if (m_Digits[i]!=null) 
			{
				m_Digits[i].SetAlpha(alpha);
			}
		}
	}

	public void SetScale(Vector3 scale)
	{
		m_scale = scale;
		// The two-argument Vector3 constructor leaves z at 0.
		this.transform.localScale = new Vector3(m_masterscale.x * m_scale.x, m_masterscale.y * m_scale.y);
		UpdateNumber();
	}
	
	public void SetMasterScale(Vector3 masterscale)
	{
		m_masterscale = masterscale;
		this.transform.localScale = new Vector3(m_masterscale.x * m_scale.x, m_masterscale.y * m_scale.y);
		UpdateNumber();
	}

	public void Fade(float start,float end, float duration, ENUM.SAEB saeb)
	{
		for (int i=0;i<m_maxlen;++i)
		{
			if (m_Digits[i]!=null) 
			{
				m_Digits[i].Fade(start,end,duration,saeb);
			}
		}
	}

	public void Jump()
	{
		m_jumpingtime = 0.2f;
		// Sets the rate to reach the peak over 0.2 s, for example 1.2 / 0.2 = 6 per second
		// starting from a scale of 0.
		m_jumpingdscale = m_jumpingscale * (1 / m_jumpingtime);
		m_jumpingtimer = 0;
		SetScale(Vector3.zero);
		m_phase = 0;
	}

	void Update()
	{
		if (m_phase==0) 
		{
			m_jumpingtimer += GameController.Instance.dt;
			// Frame-sized steps can overshoot the target, so the target scale is set exactly when
			// the timer expires.
			m_scale += Vector3.one * (m_jumpingdscale * GameController.Instance.dt);
			if (m_jumpingtimer >= m_jumpingtime)
			{
				SetScale(new Vector3(m_jumpingscale,m_jumpingscale));
				m_jumpingtime = 0.1f;
				// The shrink back to 1 over 0.1 s runs at (1 - 1.2) / 0.1 = -2 per second.
				m_jumpingdscale = (1 - m_jumpingscale) * (1 / m_jumpingtime);
				m_jumpingtimer = 0;
				++m_phase;
			}
			else
			{
				SetScale(m_scale);
			}
		}

		else if (m_phase==1)
		{
			m_jumpingtimer += GameController.Instance.dt;
			m_scale += Vector3.one * (m_jumpingdscale * GameController.Instance.dt);
			if (m_jumpingtimer >= m_jumpingtime)
			{
				SetScale(Vector3.one);
				// Snaps to scale 1 and returns to the idle phase -1, so Update stops changing the
				// scale.
				m_phase = -1;
			}
			else
			{
				SetScale(m_scale);
			}
		}
	}

	public void Destroy(bool destroysprites = true)
	{
		Free(destroysprites);
		Destroy(this.gameObject);
	}

	/// <summary>
	/// With destroysprites false, the digits are only detached from this object; SM.DestroySprite
	/// is not called on them. Methods that check for null then skip those slots.
	/// </summary>
	public void Free(bool destroysprites = true)
	{
		for (int i=0;i<m_maxlen;++i)
		{
			if (m_Digits[i]!=null) 
			{
				if (destroysprites)
				{
					SM.DestroySprite(m_Digits[i]);
				}
				m_Digits[i] = null;
			}
		}
	}
}
