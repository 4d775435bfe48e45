/*
 * Builds a game button from a background sprite plus a foreground sprite parented to the
 * background. The foreground is therefore positioned relative to the background. Enable, disable,
 * material and fade go to both sprites. Scale and Breathe go to the background only. Free only
 * drops the references before destroying this object. Destroy first releases both sprites through
 * SM.
 */
using UnityEngine;

public class DKGameButton : MonoBehaviour
{
	public DKSprite BGSprite;
	public DKSprite FGSprite;

	public bool Init(string fgname,string bgname, Album album, Transform parent, Vector3 pos)
	{
		// The background is created under this object's transform, and pos is applied to the
		// background sprite only.
		BGSprite = SM.CreateSpriteFromAtlas(bgname, album, this.transform);
		BGSprite.name = "GameButtonBG " + fgname;
		BGSprite.SetPosVec(pos);
		// Parenting the foreground to the background transform places it relative to the
		// background, so it gets no position of its own.
		FGSprite = SM.CreateSpriteFromAtlas(fgname, album, BGSprite.transform);
		FGSprite.name = "GameButtonFG " + fgname;

		return true;
	}

	public void Enable()
	{
		BGSprite.Enable();
		FGSprite.Enable();
	}

	public void Disable()
	{
		BGSprite.Disable();
		FGSprite.Disable();
	}

	public void SetMaterial(Material mat)
	{
		BGSprite.SetMaterial(mat);
		FGSprite.SetMaterial(mat);
	}

	public void SetMasterScale(Vector3 scale)
	{
		BGSprite.SetMasterScale(scale);
	}
	
	public void SetScale(Vector3 scale)
	{
		BGSprite.SetScale(scale);
	}

	public void Breathe()
	{
		GameController.Instance.Breathe(BGSprite);
	}

	public void Fade(float start,float end, float duration, ENUM.SAEB saeb = ENUM.SAEB.SAEB_STOP)
	{
		BGSprite.Fade(start,end,duration,saeb);
		FGSprite.Fade(start,end,duration,saeb);
	}

	/// <summary>
	/// Unlike Destroy, the sprites are not passed to SM.DestroySprite here; only the references are
	/// cleared.
	/// </summary>
	public void Free()
	{
		BGSprite = null;
		FGSprite = null;
		Destroy(this.gameObject);
	}

	public void Destroy()
	{
		if (BGSprite!=null)
		{
			SM.DestroySprite(BGSprite);
			BGSprite = null;
		}
		if (FGSprite!=null)
		{
			SM.DestroySprite(FGSprite);
			FGSprite = null;
		}

		Destroy(this.gameObject);
	}

	void OnDestroy()
	{
		BGSprite = null;
		FGSprite = null;
	}
}
