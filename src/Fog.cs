/*
 * Slows units inside its cloud for a limited time. The collider child reports which units are
 * slowed. startItem stops particle emission fogDestroyTimeout seconds before the end. At lifeTime
 * it restores normal speed for every unit still listed and destroys the fog.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


public class Fog : StartableItem {
	public ParticleEmitter fogEmitter;

	public float slowDownFactor = 1f;
	protected float lifeTime = 8f;
	protected float fogDestroyTimeout = 2.0f;

	protected List<MapUnitGroup> slowerUnits;

	// Use this for initialization
	private void Awake () {
		slowerUnits = new List<MapUnitGroup>();
	}

	public void slowUnit(MapUnitGroup unit) {
		if (!slowerUnits.Contains(unit)) {
			slowerUnits.Add(unit);
		}
	}

	public bool isFogSlowingUnit(MapUnitGroup un) {
		return slowerUnits.Contains(un);
	}

	public void freeUnit(MapUnitGroup unit) {
		slowerUnits.Remove(unit);
	}

	protected void freeAllUnits() {
		foreach (MapUnitGroup un in slowerUnits) {
			un.setSlowDown(false, 1f);
		}
	}

	public void setFogValue(float factor) {
		slowDownFactor = factor;
		// Each call multiplies the current lifetime: factor 1.5 turns 8 s into 12 s, and emission
		// then stops at 10 s.
		lifeTime = lifeTime*factor;
	}

	public override void startItem ()
	{
		StartCoroutine(disableFog(lifeTime-fogDestroyTimeout));
		StartCoroutine(freeAndDestroy(lifeTime));
	}

	private IEnumerator freeAndDestroy(float time) {
		yield return new WaitForSeconds(time);
		freeAllUnits();
		Destroy(gameObject);
	}
	
	private IEnumerator disableFog(float time) {
		yield return new WaitForSeconds(time);
		fogEmitter.emit = false;
	}






}
