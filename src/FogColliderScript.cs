/*
 * Trigger on a child of a Fog that slows units passing through it. On entry it climbs from the
 * touched collider's parent and slows the nearest ancestor unit not already slowed by this fog,
 * using the fog's factor. On exit it restores the nearest unit to factor 1 and removes it from the
 * fog's list.
 */
using UnityEngine;



public class FogColliderScript : MonoBehaviour {

	protected Fog fog;

	private void Awake() {
		fog = transform.parent.GetComponent<Fog>();
	}

	private void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == GameEngine.UNIT_SELECTION_LAYER) {
			UnityEngine.Debug.Log("Has unit in fog");
			for (Transform parentTr = other.transform.parent; parentTr != null; parentTr = parentTr.parent) {
				MapUnitGroup mapUnit = parentTr.GetComponent<MapUnitGroup>();
				if (mapUnit!=null && ! fog.isFogSlowingUnit(mapUnit)) {
					mapUnit.setSlowDown(true, fog.slowDownFactor);
					fog.slowUnit(mapUnit);
					break;
				}
			}
		}
	}

	private void OnTriggerExit(Collider other) {
		if (other.gameObject.layer == GameEngine.UNIT_SELECTION_LAYER) {
			for (Transform parentTr = other.transform.parent; parentTr != null; parentTr = parentTr.parent) {
				MapUnitGroup mapUnit = parentTr.GetComponent<MapUnitGroup>();
				if (mapUnit!=null) {
					mapUnit.setSlowDown(false, 1f);
					fog.freeUnit(mapUnit);
					break;
				}
			}
		}
	}
}
