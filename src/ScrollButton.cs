using UnityEngine;

/// <summary>
/// On screens narrower than 3:2 the button is moved to x = minX, mirrored for buttons placed left
/// of centre.
/// </summary>
public class ScrollButton : MonoBehaviour {
	protected float minX = 12.4f;
	
	// Use this for initialization
	void Start () {
		 if(transform.localPosition.x < 0f) {
		 	minX *= -1;
		 }
		// E.g. 1024x768 gives 1.33 and moves the button; 1920x1080 gives 1.78 and leaves it.
		float prop = (float)Screen.width / (float)Screen.height;
		if(prop < 1.5f) {
			transform.localPosition = new Vector3(minX, transform.localPosition.y, transform.localPosition.z);
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
