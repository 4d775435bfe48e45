/*
 * Builds a button from an atlas background sprite and an optional text label, both placed at pos.
 * Enable, disable, material and scale calls are passed to both of them. Label stays null when the
 * label string is empty, so each forwarder checks it. Destroy releases the sprite through SM and
 * the label through its own Destroy, then removes the game object.
 */
using UnityEngine;

public class DKButton : MonoBehaviour
{
	public DKSprite BGSprite;
	public DKText Label;

	public bool Init(string label,int width,int height, Vector3 pos, Album album, Transform parent)
	{
		BGSprite = SM.CreateSpriteFromAtlas("button-normal", album, parent);
		BGSprite.name = "spButtonBG " + label;
		// width and height become the background's master scale, not a pixel size.
		BGSprite.SetMasterScale(new Vector3(width,height));
		BGSprite.SetPosVec(pos);
		// Gives an empty string no label. label must not be null, because Length is read.
		if (label.Length>0)
		{
			Label = GameController.Instance.CreateText(label, GameController.Instance.GameFont1, 0, 1.0f, album, parent, pos, 1);
		}

		transform.parent = parent;
		transform.localScale = new Vector3(1,1);
		transform.localPosition = pos;
		return true;
	}

	public void Enable()
	{
		BGSprite.Enable();
		if (Label != null)
		{
			Label.Enable();
		}
	}

	public void Disable()
	{
		BGSprite.Disable();
		if (Label!=null)
		{
			Label.Disable();
		}
	}

	public void SetMaterial(Material mat)
	{
		BGSprite.SetMaterial(mat);
		if (Label!=null)
		{
			Label.SetMaterial(mat);
		}
	}

	public void SetMasterScale(Vector3 scale)
	{
		BGSprite.SetMasterScale(scale);
		if (Label!=null)
		{
			Label.SetMasterScale(scale);
		}
	}

	public void SetScale(Vector3 scale)
	{
		BGSprite.SetScale(scale);
		if (Label!=null)
		{
			Label.SetScale(scale);
		}
	}

	public void Destroy()
	{
		if (BGSprite!=null)
		{
			SM.DestroySprite(BGSprite);
			BGSprite = null;
		}
		if (Label!=null)
		{
			Label.Destroy();
			Label = null;
		}

		// Runs after both parts are released and their fields set to null. A second call therefore
		// skips them.
		Destroy(this.gameObject);
	}

	void OnDestroy()
	{
		BGSprite = null;
		Label = null;
	}
}
