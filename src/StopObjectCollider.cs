/*
 * Trigger on a unit's child object that reports contacts to the owning MapUnitGroup, found in
 * Start by walking up the parents. Other units and obstacles are passed on as collisions, and
 * projectiles entering it are handled as hits.
 */
using UnityEngine;

public class StopObjectCollider : MonoBehaviour {

	protected MapUnitGroup thisGroup;

	// Use this for initialization
	void Start () {
		// Since colliders can be defined on child objects...
		Transform tr;
		for (tr = transform.parent; tr != null; tr = tr.parent) {
			thisGroup = tr.GetComponent<MapUnitGroup> ();
			if (thisGroup != null) {
				break;
			}
		}
	}

	void OnTriggerStay(Collider collision) {
		// Contacts count only while moving and while shouldBlockByPauseCollider allows; the other
		// unit is the first MapUnitGroup above the touched collider, and touching itself is
		// ignored.
		if (thisGroup.isMoving() && collision.gameObject.tag == GameEngine.UNIT_COLLIDER_TAG) {
			Transform tr;
			for (tr = collision.gameObject.transform.parent; tr != null; tr = tr.parent) {
				MapUnitGroup mp = tr.GetComponent<MapUnitGroup> ();
				if (mp != null) {
					if (mp != thisGroup && thisGroup.shouldBlockByPauseCollider()) {
						thisGroup.handleObjectCollidingUnit(mp);
					}
					break;
				}
			}
		} else if (collision.gameObject.layer == GameEngine.OBSTACLE_LAYER && thisGroup.isMoving() && thisGroup.shouldBlockByPauseCollider()) {
			thisGroup.handleObjectCollidingObstacle(collision.gameObject);
		}
	}

	void OnTriggerEnter(Collider collision) {
		// On entry, unit contacts are reported even when not moving.
		if (collision.gameObject.tag == GameEngine.UNIT_COLLIDER_TAG) {
			Transform tr;
			for (tr = collision.gameObject.transform.parent; tr != null; tr = tr.parent) {
				MapUnitGroup mp = tr.GetComponent<MapUnitGroup> ();
				if (mp != null) {
					if (mp != thisGroup && thisGroup != null) {
						thisGroup.handleObjectCollidingUnit(mp);
					}
					break;
				}
			}
		} else if (collision.gameObject.layer == GameEngine.OBSTACLE_LAYER) {
			if (thisGroup.isMoving()) {
				thisGroup.handleObjectCollidingObstacle(collision.gameObject);
			}
		} else if (collision.gameObject.layer == GameEngine.PROJECTILE_LAYER) {
			Debug.Log(collision.gameObject.name);
			// Ugh! Not very robust check...
			Projectile proj = collision.gameObject.GetComponent<Projectile>();
			if (proj == null) {
				proj = collision.gameObject.transform.parent.GetComponent<Projectile>();
			}
			if (proj != null) {
				MapUnitGroup mp = proj.getUnitParent(transform);
				// Hits on the projectile's own owner are ignored.
				if (mp != proj.getProjectileOwner()) {
					proj.handleProjectileDestroyedOn(mp);
				}
			}
		}
	}

	
}
