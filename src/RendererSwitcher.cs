/*
 * Blinks the object's Renderer by toggling its enabled flag from Update, keeping it hidden for
 * blinkTimeOff seconds and visible for blinkTimeOn seconds.
 */
using UnityEngine;
using System.Collections;

public class RendererSwitcher : MonoBehaviour {
	protected float nextSwitchTime = 0f;
	public float blinkTimeOn = 1f;
	public float blinkTimeOff = 1f;
	protected bool blinking = true;
	protected bool isOn = true;
	
	// Use this for initialization
	void Start () {}
	
	public void scheduledBlinking(float t) {
		StartCoroutine(blinkSc(t));
	}
	
	/// <summary>
	/// This only sets blinking after t seconds; blinking already starts true and nothing in this
	/// class clears it.
	/// </summary>
	IEnumerator blinkSc(float t) {
		yield return new WaitForSeconds(t);
		startBlinking();
	}
	
	public void startBlinking() {
		blinking = true;
	}
	
	protected void handleBlinking() {
		// nextSwitchTime starts at 0, so the first Update hides the renderer; with both times at
		// 1, it then toggles about once a second.
		if(blinking && Time.time > nextSwitchTime) {
			if(isOn) {
				nextSwitchTime = Time.time + blinkTimeOff;
				Renderer rend = GetComponent<Renderer>();
					rend.enabled = false;
				isOn=false;
			} else {
				nextSwitchTime = Time.time + blinkTimeOn;
				Renderer rend = GetComponent<Renderer>();
					rend.enabled = true;
				isOn=true;	
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		handleBlinking();
	}
}
