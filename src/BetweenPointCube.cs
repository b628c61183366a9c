/*
 * Picks random ground points inside one of several box-shaped areas, choosing the box by weight.
 * Awake builds running sums of the weights and hides each box's renderer. getRandomPoint then
 * rolls once against those sums and samples evenly within the chosen box's x/z footprint.
 */
using UnityEngine;

public class BetweenPointCube : MonoBehaviour {
	public Transform[] areas;

	public float[] areasProbability;
	protected float[] accumulateProbs;

	private void Awake() {
		// Running sums of the weights, e.g. 0.2, 0.5, 0.3 gives 0.2, 0.7, 1.0. The weights should
		// add up to 1, else a roll above the last sum takes the last area.
		accumulateProbs = new float[areasProbability.Length]; 
		accumulateProbs[0] = areasProbability[0];
		for (int i = 1; i < areasProbability.Length; i++) {
			accumulateProbs[i] = accumulateProbs[i-1] + areasProbability[i];
		}

		for (int i = 0; i < areas.Length; i++) {
			Renderer re = areas[i].GetComponent<Renderer>();
			if (re != null) {
				re.enabled = false;
			}
		}
	}

	public Vector3 getRandomPoint(float yval, out int areaInd) {
		float rndm = Random.value;
		areaInd = 0;
		// Takes the first area whose running sum reaches the roll: with sums 0.2, 0.7, 1.0, a roll
		// of 0.5 gives index 1.
		while (areaInd < accumulateProbs.Length - 1 && rndm > accumulateProbs[areaInd]) {
			areaInd = areaInd +1;
		}

		Transform area = areas[areaInd];

		// The bounds treat the box as unrotated, centered on its position, and sized by its scale;
		// the box's z extent supplies the returned z.
		float maxX = area.position.x + area.localScale.x / 2;
		float minX = maxX - area.localScale.x;

		float maxY = area.position.z + area.localScale.z / 2;
		float minY= maxY - area.localScale.z;

		float xPos = Random.value*(maxX-minX)+minX;
		float yPos = Random.value*(maxY-minY)+minY;

		return new Vector3(xPos, yval, yPos);
	}

	public void hideArea() {
		for (int i = 0; i < areas.Length; i++) {
			areas[i].gameObject.active = false;
		}
		gameObject.active = false;
	}

}
