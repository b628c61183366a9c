/*
 * Drives the attached Light toward maxIntensity each frame with a lerp, then, once within 0.1 of
 * that peak, retargets to zero so the flash fades out.
 */
using UnityEngine;

public class LightExplosion : MonoBehaviour {
	
	public float lightChangeSpeed = 10.0f;
	public float maxIntensity = 80.0f;
	
	protected Light lightt;
	
	protected float destIntensity;
	
	// Use this for initialization
	void Start () {
		lightt = GetComponent<Light>();
		destIntensity = maxIntensity;
	}
	
	// Update is called once per frame
	void Update () {
		lightt.intensity = Mathf.Lerp(light.intensity, destIntensity, lightChangeSpeed * Time.deltaTime);
		if(Mathf.Abs(lightt.intensity - maxIntensity) < 0.1f && maxIntensity == destIntensity) {
			destIntensity = 0;
		}
	}
}
