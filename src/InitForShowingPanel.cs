/*
 * Scales this object uniformly by the screen aspect ratio relative to
 * defaultWidthProp:defaultHeightProp, then re-applies its screen placement.
 */
using UnityEngine;

public class InitForShowingPanel : MonoBehaviour {
	public bool allowUpScale;
	public bool autoAdjust;
	public float defaultWidthProp = 3.0f;
	public float defaultHeightProp = 2.0f;
	public EZScreenPlacement toUpdate;
	// Use this for initialization
	void Start () {
		if (autoAdjust) {
	        initForShowing();
		}
	}
	
	public void initForShowing() {
		float proportion = (float)Screen.width/(float)Screen.height;
		Debug.Log("Proportion is " + proportion);
		// Example with the 3:2 defaults: 16:9 gives 1.778*2/3 ≈ 1.19, which is clamped to 1 unless
		// upscaling is allowed, and 4:3 gives about 0.89.
		float scale = (proportion*defaultHeightProp)/defaultWidthProp;
		Debug.Log("scale is " + scale);
		if (!allowUpScale) {
			scale = Mathf.Clamp01(scale);
		}
		Vector3 s = new Vector3(scale,scale,scale);
		transform.localScale = s;
		if (toUpdate != null) {
			toUpdate.PositionOnScreen();
		}
	}
}
