/*
 * Holds one unit type's combat stats and derives per-shot values from them. Hit strengths are
 * given per shoot cycle of SHOOT_CYCLE_TIME seconds. initModelData divides both the strengths and
 * the cycle by shootFrequency, so each shot deals an equal share and shots are spaced evenly. The
 * other methods look up stats by target type and check the collision lists.
 */
using UnityEngine;

public enum UnitType { INFANTRY, WEHICLE, PLANE, BUILDING, MINE, AIR_RAID }

public class UnitData : MonoBehaviour {

    public float moveSpeed;

	public float shootRangeRadiusStart;
	public float shootRangeRadiusEnd;

	public float shootRangeAngle = 45;
    
    public float hitStrengthAgainstInfantry;
    public float hitStrengthAgainstWehicles;
    public float hitStrengthAgainstPlanes;
	public float hitStrengthAgainstBuildings;

	public float energy = 10;

	public int shootFrequency;			//shoot per cycle

	public static float SHOOT_CYCLE_TIME = 3f;
	
	public GameObject[] unitIconPrefabs;
	public GameObject unitModelPrefab;

	protected float quantHitStrengthAgainstInfantry;
    protected float quantHitStrengthAgainstWehicles;
    protected float quantHitStrengthAgainstPlanes;
	protected float quantHitStrengthAgainstBuildings;

	protected float nextShootTimout;

	public bool stopsWhenAttacking = true;

	public bool pathGoesOutsideScreen = false;

	public UnitType unitType;

	public AudioClip shootSound;
	public AudioClip dieSound;

	public int moneyValue = 10;

	/// <summary>
	/// These lists decide isDestroyedBy and isNotBlockedBy; an empty list makes both return false
	/// for every type.
	/// </summary>
	public UnitType[] destroyedInCollisionByUnits;
	public UnitType[] notBlockedByUnits;

	public bool isDestroyedBy(UnitType type) {
		for (int i=0; i<destroyedInCollisionByUnits.Length; i++) {
			if (destroyedInCollisionByUnits[i] == type)
				return true;
		}
		return false;
	}

	public bool isNotBlockedBy(UnitType type) {
		for (int i=0; i<notBlockedByUnits.Length; i++) {
			if (notBlockedByUnits[i] == type)
				return true;
		}
		return false;
	}

	public bool isMine() {
		return unitType==UnitType.MINE;
	}

	public bool isAirRaid() {
		return unitType==UnitType.AIR_RAID;
	}

	public bool isStaticObject() {
		return moveSpeed == 0f;
	}

	public void initModelData() {
		calculateOneHitStrengts();
		calculateNextShootTimeout();
	}

	public GameObject getIconPrefabForPlayer(PlayerColor plCol) {
		if (unitIconPrefabs.Length > 0) {
			// The player color's numeric value indexes the array, so icons must be ordered by
			// color.
			return unitIconPrefabs[(int)plCol];
		}
		return null;
	}
	
	public float getOneHitEnergyDecreaseAgainstUnit(UnitType unitT) {
		switch (unitT) {
		case UnitType.INFANTRY:
			return quantHitStrengthAgainstInfantry;
		case UnitType.WEHICLE:
			return quantHitStrengthAgainstWehicles;
		case UnitType.PLANE:
			return quantHitStrengthAgainstPlanes;
		case UnitType.BUILDING:
			return quantHitStrengthAgainstBuildings;
		// Types without their own value, such as MINE and AIR_RAID, fall back to the infantry
		// value.
		default:
			return quantHitStrengthAgainstInfantry;
		}
	}

	public float getHitEnergyValue(UnitType unitT) {
		switch (unitT) {
		case UnitType.INFANTRY:
			return hitStrengthAgainstInfantry;
		case UnitType.WEHICLE:
			return hitStrengthAgainstWehicles;
		case UnitType.PLANE:
			return hitStrengthAgainstPlanes;
		case UnitType.BUILDING:
			return hitStrengthAgainstBuildings;
		default:
			return hitStrengthAgainstInfantry;
		}
	}

	protected void calculateOneHitStrengts() {
		// Example: a strength of 12 with 3 shots per cycle gives 4 per shot and a 1 s timeout in a
		// 3 s cycle. A shootFrequency of 0 makes these float divisions yield infinity or NaN
		// instead of throwing.
		quantHitStrengthAgainstInfantry = hitStrengthAgainstInfantry/shootFrequency;
        quantHitStrengthAgainstBuildings = hitStrengthAgainstBuildings/shootFrequency;
        quantHitStrengthAgainstWehicles = hitStrengthAgainstWehicles/shootFrequency;
        quantHitStrengthAgainstPlanes = hitStrengthAgainstPlanes/shootFrequency;
	}
	
	protected void calculateNextShootTimeout() {
		nextShootTimout = SHOOT_CYCLE_TIME/shootFrequency;
	}
	
	public float getNextShootTimeout() {
		return nextShootTimout;
	}

}
