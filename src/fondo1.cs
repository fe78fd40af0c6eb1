/*
 * Scrolls this object straight down in world space from its start position, jumping back every
 * tileSizeZ units, and doubles its x scale in landscape.
 */
using UnityEngine;

public class fondo1 : MonoBehaviour {

	private Vector3 startPosition;
	private float scrollSpeed = 0.5f;
	private float tileSizeZ = 10.0f;

	void Awake() {
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false; 
		// Si el fondo debe ser "landscape"
		if (Screen.orientation == ScreenOrientation.Landscape || 
			Screen.orientation == ScreenOrientation.LandscapeLeft ||
			Screen.orientation == ScreenOrientation.LandscapeRight) {
			transform.localScale = new Vector3 (2, 1, 1);
		}
		startPosition = transform.position;
	}
	void Update () {
		// The offset cycles from 0 to 10 every 20 seconds. At Time.time 23 it is 11.5, wrapped to
		// 1.5.
		float newPosition = Mathf.Repeat(Time.time * scrollSpeed, tileSizeZ);
		transform.position = startPosition + Vector3.down * newPosition;
	}
}
