/*
 * Area-damage trigger of a projectile. While enabled, it hurts each non-owner unit whose inner
 * model is inside it, at most once per unit. The unit hit directly is added beforehand through
 * addHurtedUnit.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectileExplodeCollider : MonoBehaviour {
	
	private List<MapUnitGroup> hurtedEnemies;
	private Projectile projectile;

	private void Awake() {
		hurtedEnemies = new List<MapUnitGroup>();
		projectile = transform.parent.GetComponent<Projectile>();
	}

	private void OnTriggerStay(Collider other) {
		if (other.gameObject.layer == GameEngine.INNER_MODEL_LAYER) {
			for (Transform parentTr = other.transform.parent; parentTr != null; parentTr = parentTr.parent) {
				MapUnitGroup mapUnit = parentTr.GetComponent<MapUnitGroup>();
				if (mapUnit!=null) {
					if (! projectile.isOwner(mapUnit) ) {
						if (! hurtedEnemies.Contains(mapUnit) ) {
							hurtedEnemies.Add(mapUnit);
							projectile.hurtUnit(mapUnit);
						}
					}
					// Stops at the nearest unit even when that unit is the owner or already hurt,
					// so higher ancestors are never checked.
					break;
				}
			}
			
		}
	}
	
	public void addHurtedUnit(MapUnitGroup gr) {
		if (! hurtedEnemies.Contains(gr) ) {
			hurtedEnemies.Add(gr);
		}
	}
}
