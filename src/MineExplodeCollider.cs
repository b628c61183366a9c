/*
 * Trigger that sets off the parent projectile when the inner-model collider of any non-plane unit
 * enters it; planes pass without setting it off.
 */
using System.Collections.Generic;
using UnityEngine;

public class MineExplodeCollider : MonoBehaviour {
	
	private List<MapUnitGroup> hurtedEnemies;
	private Projectile projectile;
	
	private void Awake() {
		projectile = transform.parent.GetComponent<Projectile>();
	}
	
	private void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == GameEngine.INNER_MODEL_LAYER) {
			MapUnitGroup unit = projectile.getUnitParent(other.gameObject.transform);
			if (unit != null) {
				if (unit.unitData.unitType != UnitType.PLANE) {
					projectile.handleCollision(other.gameObject);
				}
			}
		}
	}
}
