using UnityEngine;

public class PauseMoveColliderScript : MonoBehaviour {

	protected MapUnitGroup thisGroup;

	// Use this for initialization
	void Start () {
		// Since colliders can be defined on child objects...
		Transform tr;
		// The search starts at the parent, so a group on this object itself is never found.
		for (tr = transform.parent; tr != null; tr = tr.parent) {
			thisGroup = tr.GetComponent<MapUnitGroup> ();
			if (thisGroup != null) {
				break;
			}
		}
	}

	void OnTriggerStay(Collider other) {
		// Only a moving group is blocked, by a contact on either the selection layer or the tag.
		if (thisGroup.isMoving() && (other.gameObject.layer == GameEngine.UNIT_SELECTION_LAYER || other.gameObject.tag == GameEngine.UNIT_COLLIDER_TAG)) {
			Transform tr;
			for (tr = other.transform.parent; tr != null; tr = tr.parent) {
				MapUnitGroup mp = tr.GetComponent<MapUnitGroup> ();
				if (mp != null) {
					// Only the nearest MapUnitGroup ancestor counts. The break stops an outer
					// group from being reported.
					if (mp != thisGroup && thisGroup.shouldBlockByPauseCollider()) {
						thisGroup.handleObjectIsBlockedBy(mp);
					}
					break;
				}
			}
		}
	}

	void OnTriggerExit(Collider other) {
		// Because of the operator precedence, a contact on the selection layer unblocks even when
		// the group is not blocked.
		if (thisGroup.isBlocked() && other.gameObject.tag == GameEngine.UNIT_COLLIDER_TAG ||
		    other.gameObject.layer == GameEngine.UNIT_SELECTION_LAYER) {
			Debug.Log("In trigger exit!");
			Transform tr;
			for (tr = other.transform.parent; tr != null; tr = tr.parent) {
				MapUnitGroup mp = tr.GetComponent<MapUnitGroup> ();
				if (mp != null) {
						if (mp != thisGroup) {
							Debug.Log("Unblocked!");
							thisGroup.handleObjectNotBlockedBy(mp);
						}
						break;
				}
			}
		}
	}
}
