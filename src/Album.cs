using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The sprites one part of the screen owns, in draw order: the sorting layer comes from the
/// priority and the order from the queue base plus the sprite's place in the album.
/// </summary>
public class Album
{
	public bool dontdestroy = false;

	private int m_priority;
	private int m_queuebase;
	private List<DKSprite> m_sprites = new List<DKSprite>();
	private List<DKSprite> m_tempdisabled = new List<DKSprite>();

	public Album(int priority, int queuebase)
	{
		m_priority = priority;
		m_queuebase = queuebase;
	}

	public void AddSprite(DKSprite sprite)
	{
		m_sprites.Add(sprite);
		UpdateOrder();
	}

	public void DestroySprite(DKSprite sprite)
	{
		m_sprites.Remove(sprite);
		m_tempdisabled.Remove(sprite);
		Object.Destroy(sprite.gameObject);
	}

	public void BringToFront(DKSprite sprite)
	{
		if (m_sprites.Remove(sprite))
		{
			m_sprites.Add(sprite);
			UpdateOrder();
		}
	}

	public void SendToBack(DKSprite sprite)
	{
		if (m_sprites.Remove(sprite))
		{
			m_sprites.Insert(0, sprite);
			UpdateOrder();
		}
	}

	public void SetPriority(int priority)
	{
		m_priority = priority;
		UpdateOrder();
	}

	/// <summary>
	/// Releases every sprite the way SM.DestroySprite does, also those already destroyed along
	/// with a parent sprite.
	/// </summary>
	public void Clear()
	{
		foreach (DKSprite s in m_sprites)
		{
			if (ReferenceEquals(s, null))
				continue;
			if (s.m_SpriteName != string.Empty && SM.SprRefCnt.ContainsKey(s.m_SpriteName))
				SM.SprRefCnt[s.m_SpriteName]--;
			else if (s.m_TexName != string.Empty)
			{
				TexturesContainer.Release(GameController.HILOEXT + "/" + s.m_TexName);
				if (GameController.HILOEXT != "LO") TexturesContainer.Release("LO/" + s.m_TexName);
			}
			if (s != null)
				Object.Destroy(s.gameObject);
		}
		m_sprites.Clear();
		m_tempdisabled.Clear();
	}

	public void Fade(float start, float end, float duration, ENUM.SAEB saeb = ENUM.SAEB.SAEB_STOP)
	{
		foreach (DKSprite s in m_sprites)
			if (s != null)
				s.Fade(start, end, duration, saeb);
	}

	/// <summary>Hides every shown sprite; TempEnable shows them again.</summary>
	public void TempDisable()
	{
		foreach (DKSprite s in m_sprites)
			TempDisable(s);
	}

	public void TempDisable(DKSprite sprite)
	{
		if (sprite != null && sprite.isEnabled())
		{
			sprite.Disable();
			m_tempdisabled.Add(sprite);
		}
	}

	public void TempEnable()
	{
		foreach (DKSprite s in m_tempdisabled)
			if (s != null)
				s.Enable();
		m_tempdisabled.Clear();
	}

	public bool HasFadingSprites()
	{
		foreach (DKSprite s in m_sprites)
			if (s != null && s.m_Fading)
				return true;
		return false;
	}

	public bool HasMovingSprites()
	{
		foreach (DKSprite s in m_sprites)
			if (s != null && s.m_Moving)
				return true;
		return false;
	}

	private void UpdateOrder()
	{
		for (int i = 0; i < m_sprites.Count; i++)
		{
			if (m_sprites[i] != null && m_sprites[i].m_SR != null)
			{
				m_sprites[i].m_SR.sortingLayerID = m_priority;
				m_sprites[i].m_SR.sortingOrder = m_queuebase + i;
			}
		}
	}
}
