/*
 * Animates the object's local scale toward a target set by scaleObject, and can destroy the object
 * once the animation ends.
 */
using UnityEngine;

public class ScaleObjectScript : MonoBehaviour {
	
	private bool scaling = false;		
	private Vector3 destScale;
	private bool destroyOnScale =false;
	private float scalingTime =0;
	
	private float scaleSpeed = 3.0f;
	
	void Start () {
	
	}
	
	void Update () {
		if(scaling) {
			if(scalingTime > 1) {
				scaling = false;
				if(destroyOnScale) {
					Destroy(gameObject);
				}
			} else {
				scalingTime+=Time.deltaTime*scaleSpeed;
				// The lerp starts from the current scale with a growing fraction, so each frame
				// closes more of the remaining gap.
				transform.localScale = Vector3.Lerp(transform.localScale, destScale, scalingTime);
			}
		}
	}
	
	public void scaleObject(Vector3 destS, float speed, bool needDEstroy) {
		scaling = true;
		destScale = destS;
		destroyOnScale = needDEstroy;
		scalingTime = 0;
		scaleSpeed = speed;
	}
}
