using UnityEngine;

public class CountDownFlower : MonoBehaviour {

	DKSprite sprite;
	int phase = 0;

	void Start () {
		sprite = GetComponent<DKSprite>();
	
	}
	
	// Update is called once per frame
	void Update () {

		if (phase == 0) {
			// Remove the sprite only after it has stopped moving.
			if (!sprite.m_Moving) {
				SM.DestroySprite(sprite);

			}
		}
	
	}
}
