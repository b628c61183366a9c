/*
 * Drops a spread of bombs around its own position. setAirRaid must run first: it stores where the
 * raid comes from and who owns it, and it scales the bomb count and spread radius by a factor.
 * startItem picks a random ground point inside a circle for each bomb. It places each bomb a fixed
 * distance back along the line from the start position, and launches it after a short random
 * delay. The handler object is destroyed after lifeTimeout.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AirRaidHandler : StartableItem {
	public GameObject bombPrefab;

	protected Vector3 startPos;
	private PlayerManager owner;
	
	/// <summary>
	/// Static base count, shared with the shop's description; each raid scales its own copy.
	/// </summary>
	public static float airRaidNumber = 5;
	protected int bombsNumber;
	protected float bombingRadius = 1;

	protected float airRaidHeight = 10;

	protected float airRaidStrength = 1000;

	protected float lifeTimeout = 10;

	public void setAirRaid(Vector3 startP, float factor, PlayerManager pm) {
		startPos = startP;
		// Example: factor 2 gives 10 bombs, and factor 0.5 gives (int)2.5 = 2, since the cast
		// truncates.
		bombsNumber = (int) (factor * airRaidNumber);
		bombingRadius = factor*bombingRadius;

		owner = pm;

	}

	public override void startItem () {
		Vector3 shootDir = Vector3.zero;
		for (int i=0; i<bombsNumber; i++) {
			Vector3 destPos = getRandomDestPos(transform.position);

			// Only the first bomb sets the direction, so all bombs fly in parallel, each starting
			// airRaidHeight units back from its own target point.
			if (i==0) {
				shootDir = destPos - startPos;
				shootDir = shootDir.normalized * airRaidHeight;
			}

			Vector3 bombStartPos = destPos - shootDir;

			// Each delay falls between 0.1 and 0.3 seconds, which staggers the drops.
			StartCoroutine(
				scheduledCreateAirRaid(Random.value * 0.2f + 0.1f, bombStartPos, shootDir));

		}

		Destroy(gameObject, lifeTimeout);
	}

	private IEnumerator scheduledCreateAirRaid(float timeout, Vector3 start, Vector3 dir) {
		yield return new WaitForSeconds(timeout);

		GameObject gob = (GameObject) Instantiate(bombPrefab, start, Quaternion.identity);
		Projectile pr = gob.GetComponent<Projectile>();
		pr.setPlayerManagerOwner(owner);
		Rigidbody rgb = gob.GetComponent<Rigidbody>();
		rgb.AddForce(dir.normalized * airRaidStrength);
	}
	
	protected Vector3 getRandomDestPos(Vector3 center) {
		//Random Point inside a circle
		Vector2 randDir = Random.insideUnitCircle * bombingRadius;
		Vector3 pos = center + new Vector3(randDir.x, 0, randDir.y);
		return pos;
	}
	
	private void Start() {
	}

	// Update is called once per frame
	void Update () {
	}
}
