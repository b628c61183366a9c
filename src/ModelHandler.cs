/*
 * Runs the visible model of a unit group: it colors renderers and guns by player, turns and fires
 * the guns at the attacked unit each frame, swings them home when idle, and breaks the model apart
 * when the unit dies. attack moves the state from FREE to ATTACKING and endAttack moves it back,
 * while playDestroy sets DESTROYED for good. setBelongsTo must run before the first Update,
 * because it sets thisUnit, which Update reads. Gun slots keep their spawn positions from Awake,
 * so forceGunsNumber can refill destroyed ones.
 */
using UnityEngine;
using System.Collections;

public class ModelHandler : MonoBehaviour {

	protected float gunRotationSpeed = 3f;

	protected float attackAngleRange = 5f;

	/// <summary>
	/// Seconds the death explosion instance lives before it is destroyed.
	/// </summary>
	protected float explosionTimeout = 2f;

	/// <summary>
	/// Delay between playDestroy and swapping the hull for its destructed version.
	/// </summary>
	protected float hullDestructionTimeout = 0.3f;

	public Material[] materials;

	public Renderer[] renderers;

	public RotatingGun[] guns;

	protected Vector3[] gunsInitLocPos;

	protected MapUnitGroup enemyToAttack;

	protected MapUnitGroup thisUnit;

	public GameObject destroyExplosionPrefab;

	public Transform hullObject;

	public GameObject destructedHullPrefab;

	public Collider[] modelColliders;

	protected bool adjustModelColliderSize = false;

	/// <summary>
	/// Collider scales captured in setBelongsTo; destroyRandomGun scales from these, not from the
	/// current size.
	/// </summary>
	protected Vector3[] initialScales;
	
	protected enum CurrentModelState {
		FREE,
		ATTACKING,
		DESTROYED
	}

	protected CurrentModelState currentState = CurrentModelState.FREE;

	// Use this for initialization
	void Awake () {
		gunsInitLocPos = new Vector3[guns.Length];
		for (int i = 0; i < gunsInitLocPos.Length; i++) {
			gunsInitLocPos[i] = guns[i].transform.localPosition;
		}
	}

	public void setBelongsTo(PlayerColor color) {
		thisUnit = transform.parent.GetComponent<MapUnitGroup> ();
		if (modelColliders != null) {
			initialScales = new Vector3[modelColliders.Length];
			for (int i = 0; i < modelColliders.Length; i++) {
				initialScales[i] = modelColliders[i].transform.localScale;
			}
		}

		Material mat = getMaterial (color);
		foreach (Renderer rend in renderers) {
			rend.material = mat;
		}
		foreach (RotatingGun gun in guns) {
			gun.setMaterial(mat);
		}
	}

	protected void disableModelColliders() {
		if (modelColliders != null) {
			foreach (Collider col in modelColliders) {
				col.enabled = false;
			}
		}
	}

	protected Material getMaterial(PlayerColor color) {
		// The material index is the color's enum value, and colors out of range fall back to the
		// last material, e.g. two materials and value 3 give materials[1].
		return materials.Length > (int) color ? materials [(int)color] : materials [materials.Length - 1];
	}

	public void attack(MapUnitGroup unit) {
		enemyToAttack = unit;
		setCurrentState (CurrentModelState.ATTACKING);
		setRotateGunsTo (unit.transform.position);
	}

	public MapUnitGroup getAttackedUnit() {
		return enemyToAttack;
	}

	public void endAttack() {
		enemyToAttack = null;
		setCurrentState (CurrentModelState.FREE);
		setGunsEndShoot ();
	}

	protected void setRotateGunsTo(Vector3 lookAtPosition) {
		for (int i = 0; i < guns.Length; i++) {
			if (!guns [i].isDestroyed ()) {
				guns [i].setAimTo (lookAtPosition);
			}
		}
	}

	protected void setGunsEndShoot() {
		for (int i = 0; i < guns.Length; i++) {
			if (!guns [i].isDestroyed ()) {
				guns[i].endShoot();
			}
		}
	}

	public void setModelGoing() {
		for (int i = 0; i < guns.Length; i++) {
			if (!guns [i].isDestroyed ()) {
				guns[i].setGoing();
			}
		}
	}

	public void setModelStopped() {
		for (int i = 0; i < guns.Length; i++) {
			if (!guns [i].isDestroyed ()) {
				guns[i].setStop();
			}
		}
	}

	// Update is called once per frame
	void Update () {
		if (!thisUnit.shouldModelUpdate ()) {
			return;
		}
		if (currentState == CurrentModelState.ATTACKING) {
			// Aim is refreshed every frame so the guns follow a moving target; handleEnemyHurted
			// runs only when tryShoot reports a hit, which projectile guns never do.
			setRotateGunsTo(enemyToAttack.transform.position);
			for (int i = 0; i < guns.Length; i++) {
				if (guns[i] != null && enemyToAttack != null && thisUnit != null && !guns[i].isDestroyed() &&
				    guns[i].tryShoot(thisUnit, enemyToAttack.getCurrentToAimTransform())) {
					thisUnit.handleEnemyHurted(enemyToAttack);
				}
			}
		} else if (currentState != CurrentModelState.DESTROYED) {
			for (int i = 0; i < guns.Length; i++) {
				if (!guns [i].isDestroyed ()) {
					guns[i].checkGoingBack();
				}
			}
		}
	}

	protected void setCurrentState(CurrentModelState st) {
		currentState = st;
	}

	public void destroyRandomGun(Transform destructionSource) {
		Debug.Log ("Destroy random gun...");
		// The search begins at a random slot and wraps with modulo, so the first live gun from
		// there is destroyed, e.g. four guns and 0.6 start at slot 2 and check 2, 3, 0, 1; the
		// modulo also covers Random.value returning 1.
		int start = (int) (Random.value * guns.Length);
		for (int i = 0; i < guns.Length; i++) {
			if (!guns[(i + start) % guns.Length].isDestroyed()) {
				guns[(i + start) % guns.Length].playDestroy(destructionSource);
				break;
			}
		}

		if (adjustModelColliderSize && modelColliders != null) {
			for (int i = 0; i < modelColliders.Length; i++) {
				// Collider width and depth shrink with the energy ratio while height is kept, e.g.
				// ratio 0.5 turns scale (2, 1, 4) into (1, 1, 2).
				float coef = thisUnit.getCurrentEnergy () / thisUnit.getMaxEnergy ();
				Debug.Log ("New fact : " + coef);
				Vector3 finalScale = coef * initialScales [i];
				finalScale = new Vector3 (finalScale.x, initialScales [i].y, finalScale.z);
				modelColliders [i].transform.localScale = finalScale;
			}
		}
	}

	public void forceGunsNumber(int number) {
		int currentNumber = 0;
		GameObject prefab = null;
		for (int i = 0; i < guns.Length; i++) {
			if (!guns [i].isDestroyed ()) {
				currentNumber ++;
				if (prefab == null) {
					prefab = guns[i].gameObject;
				}
			}
		}
		// The first live gun is the template; destroyed or empty slots are refilled at their Awake
		// positions until the count reaches number, so nothing happens when number is not above
		// the live count or no gun is alive.
		int needToRepair = number - currentNumber;
		for (int i = 0; i < guns.Length; i++) {
			if (needToRepair > 0 && prefab != null && (guns [i] == null || guns [i].isDestroyed ())) {
				needToRepair --;
				// Repair
				GameObject newGun = (GameObject) Instantiate(prefab);
				newGun.transform.parent = prefab.transform.parent;
				newGun.transform.localPosition = gunsInitLocPos [i];
				newGun.transform.localRotation = prefab.transform.localRotation;
				guns [i] = newGun.GetComponent<RotatingGun> ();
			}
		}
	}

	public void playDestroy(Transform destroySource) {
		// Detached so the model no longer follows the unit; DESTROYED stops Update from driving
		// the guns.
		transform.parent = null;
		disableModelColliders ();
		setModelStopped ();
		setCurrentState (CurrentModelState.DESTROYED);
		if (destroyExplosionPrefab != null) {
			GameObject explosion = (GameObject) Instantiate(destroyExplosionPrefab, 
			                                                transform.position, transform.rotation);		
			Destroy(explosion, explosionTimeout);
		}
		for (int i = 0; i < guns.Length; i++) {
			if (!guns [i].isDestroyed ()) {
				guns[i].playDestroy(destroySource);
			}
		}
		StartCoroutine (destructHull (hullDestructionTimeout));
	}

	protected IEnumerator destructHull(float timeout) {
		Debug.Log ("Destroying hull");
		yield return new WaitForSeconds (timeout);
		performHullDestroy ();
	}

	protected void performHullDestroy() {
		// The wreck takes the owner's team material and is broken apart around the model's
		// position; the model object is destroyed whether or not a hull exists.
		if (hullObject != null) {
			Vector3 hullPosition = hullObject.transform.position;
			Quaternion hullRotation = hullObject.transform.rotation;
			GameObject destroyed = (GameObject) Instantiate(destructedHullPrefab, 
			                                                hullPosition, hullRotation);
			DestructedHull destrHull = destroyed.GetComponent<DestructedHull> ();
			Material mat = getMaterial (thisUnit.playerColor);
			destrHull.setElementsMaterial(mat);
			destrHull.applyDestruction(transform.position);
		}
		Destroy (gameObject);
	}
}
