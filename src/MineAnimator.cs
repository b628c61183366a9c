/*
 * Animates a mine by showing one of its mesh renderers at a time. It steps to the next renderer
 * every changeRate seconds and wraps back to the first. With fewer than two renderers, nothing is
 * hidden or cycled.
 */
using UnityEngine;


public class MineAnimator : MonoBehaviour {
	public MeshRenderer[] minesRenderers;
	public float changeRate=0.5f;

	private int currentVisibleObjectIndex;

	void Start () {
		if (minesRenderers.Length > 1) {
			hideAllRenderers();
			minesRenderers[0].enabled = true;
			currentVisibleObjectIndex = 0;
			InvokeRepeating("changeRenderers", 0.0f, changeRate);
		}
	}

	void Update () {
	}

	private void changeRenderers() {
		// A destroyed renderer stops the cycle for good, so no further switch is attempted on it.
		if (minesRenderers[currentVisibleObjectIndex] == null) {
			CancelInvoke();
			return;
		}
		minesRenderers[currentVisibleObjectIndex].enabled = false;
		
		if (currentVisibleObjectIndex < minesRenderers.Length-1) {
			currentVisibleObjectIndex++;
		} else {
			currentVisibleObjectIndex = 0;
		}

		if (minesRenderers[currentVisibleObjectIndex] == null) {
			CancelInvoke();
			return;
		}
		
		minesRenderers[currentVisibleObjectIndex].enabled = true;
	}

	private void hideAllRenderers() {
		for (int i=0; i<minesRenderers.Length; i++) {
			minesRenderers[i].enabled = false;
		}
	}
}
