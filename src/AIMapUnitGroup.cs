/*
 * Drives a computer-controlled unit group: it chooses an enemy target, asks the A* Seeker for a
 * path and hands the points to the base class for movement. findPathToTransform starts the first
 * leg, and OnPathComplete chains one leg per remaining between area plus a final leg to the
 * target. Each leg is appended to pathPoints, and currentSeekIndex counts the finished legs. After
 * the last leg, handlePathPointsFound loads the path and starts moving if startImmediatelly is
 * set. Update re-paths periodically after a chase begins and forces a new random target after
 * maxPauseTime seconds in the paused state.
 */
using UnityEngine;
using Pathfinding;
using System;
using System.Collections.Generic;

public enum AIUnitRole { NOT_SET, ATTACKER, DEFENDER }

public class AIMapUnitGroup : MapUnitGroup {

	public Transform targetTransform;

	public BetweenPointCube[] betweenAreas;

	protected int currentSeekIndex;

	protected Vector3 finalDestPos;
	protected Vector3 currentFromPos;
	protected Vector3 currentDestPos;
	protected List<Vector3> pathPoints;

	protected Seeker seeker;

	/// <summary>
	/// When true, a finished path starts moving at once; otherwise the loaded path waits for an
	/// external startMove call.
	/// </summary>
	protected bool startImmediatelly;

	public AIUnitRole unitRole;

	/// <summary>
	/// Set in chaseTransform; while true, updatePath re-paths once more than updatePathTimeout
	/// seconds have passed since lastPathUpdate, e.g. a path found at 10.0 s is renewed after 16.0
	/// s.
	/// </summary>
	protected bool shouldUpdatePath;
	protected float updatePathTimeout = 6f;
	protected float lastPathUpdate = 0f;

	protected float pausedTime = 0;
	protected float maxPauseTime = 6f;


	// Use this for initialization
	void Start () {
		initForStart ();
		if (unitRole == AIUnitRole.DEFENDER) {
			removeBetweenAreas();
		}
		seeker = GetComponent<Seeker>();
		if (targetTransform != null) {
			findPathToTransform(targetTransform);
		}
		pauseColliderOnAngleDelta = 40;
	}

	void Update() {
		if (gameEngine.isBattleStarted () && isAlive ()) {
			updatePath();
			handleObjectMoving();
			if (currentState == MapUnitState.MOVE_PAUSED) {
				pausedTime += Time.deltaTime;
				if (pausedTime >= maxPauseTime) {
					pausedTime = 0;
					// Trying to set another target
					setNewTarget(true);
				}
			} else {
				pausedTime = 0;
			}
		}
	}

	public override void handleObjectIsBlockedBy(MapUnitGroup un) {
		// Only living blockers count, and only for units that stop when attacking; the empty
		// branch is the attack case, an enemy or a plane of an unblocking type, which leaves
		// movement alone.
		if (un.isAlive () && unitData.stopsWhenAttacking) {
			// This means that we are attacking this unit...
			if (unitData.isNotBlockedBy(un.getUnitType()) && 
			    (playerColor != un.playerColor || un.isPlane()) ) {
			} else {
				if (un.isBuilding()) {
					Debug.Log ("Handling collided with building...");
					handleObjectCollidingObstacle (un.gameObject);
				} else {
					// The block is recorded on both groups, without duplicates on this side.
					if (!objectBlockingMe.Contains (un)) {
						objectBlockingMe.Add (un);
					}
					un.addObjectBlocking (this);
					if (currentState == MapUnitState.MOVING) {
						setCurrentState (MapUnitState.MOVE_PAUSED);
					}
					if (un is AIMapUnitGroup) {
						AIMapUnitGroup mp = (AIMapUnitGroup) un;
						if (!mp.hasModel()) {
							mp.setNewTarget(true);
						}
					}
				}
			}
		}
	}
	
	protected void removeBetweenAreas() {
		betweenAreas = new BetweenPointCube[0];
		currentSeekIndex = 0;
	}

	public virtual void startChase (MapUnitGroup mp) {
		if (targetTransform == null && canAttackUnit(mp)) {
			if (unitData.pathGoesOutsideScreen && isMoving ()) {
				return;
			}
			chaseTransform (mp.transform);
		}
	}

	protected void chaseTransform(Transform tr) {
		// Clearing the areas also resets currentSeekIndex, so the chase goes straight to the
		// target; moving starts at once only after the battle has begun.
		removeBetweenAreas ();
		targetTransform = tr;
		findPathToTransform (targetTransform);
		shouldUpdatePath = !unitData.pathGoesOutsideScreen;
		startImmediatelly = gameEngine.isBattleStarted();
	}

	protected void updatePath() {
		if (shouldUpdatePath && Time.time - lastPathUpdate > updatePathTimeout) {
			Debug.Log("SETTING NEW TARGET!");
			setNewTarget (false);
		}
	}

	public bool hasTarget(MapUnitGroup destUn) {
		return targetTransform == destUn.transform;
	}

	public List<UnitType> getTypesToAttack() {
		List<UnitType> types = new List<UnitType> ();
		// A type counts as attackable when one hit removes more than zero energy from it; the list
		// keeps the order BUILDING, INFANTRY, PLANE, WEHICLE.
		float res = unitData.getOneHitEnergyDecreaseAgainstUnit (UnitType.BUILDING);
		if (res > 0) {
			types.Add(UnitType.BUILDING);
		}
		res = unitData.getOneHitEnergyDecreaseAgainstUnit (UnitType.INFANTRY);
		if (res > 0) {
			types.Add(UnitType.INFANTRY);
		}
		res = unitData.getOneHitEnergyDecreaseAgainstUnit (UnitType.PLANE);
		if (res > 0) {
			types.Add(UnitType.PLANE);
		}
		res = unitData.getOneHitEnergyDecreaseAgainstUnit (UnitType.WEHICLE);
		if (res > 0) {
			types.Add(UnitType.WEHICLE);
		}
		return types;
	}

	public void setNewTarget(bool forced) {
		if (unitData.pathGoesOutsideScreen) {
			return;
		}
		// A forced call or a missing target asks getRandomAliveUnit for an opponent unit of the
		// attackable types; if it returns null the previous target, possibly null, is kept, and a
		// null target starts no path.
		if (forced || targetTransform == null) {
			Debug.Log("Forced or previous is null");
			PlayerManager op = gameEngine.getOpponentPlayerManager(getOwner());
			MapUnitGroup opGroup = op.getRandomAliveUnit(getTypesToAttack(), isPlane());
			if (opGroup != null) {
				targetTransform = opGroup.transform;
			}
		}
		if (targetTransform != null) {
			findPathToTransform (targetTransform);
		}
	}

	public bool isDefender() {
		return unitRole == AIUnitRole.DEFENDER;
	}

	public void setRole(AIUnitRole role) {
		unitRole = role;
	}

	public virtual void findPathToTransform(Transform targetTr) {
		Debug.Log ("AI unit looking for a path");
		lastPathUpdate = Time.time;
		pathPoints = new List<Vector3> ();
		// Both ends are flattened to ground level; the first leg aims at a random point of the
		// current between area, which is then hidden, or straight at the target when no area
		// remains.
		finalDestPos = new Vector3 (targetTr.position.x, GameEngine.GroundZeroLevel, targetTr.position.z);
		currentFromPos = new Vector3 (transform.position.x, GameEngine.GroundZeroLevel, transform.position.z);
		currentDestPos = finalDestPos;
		if (betweenAreas.Length > 0 && currentSeekIndex < betweenAreas.Length) {
			int currInd;
			currentDestPos = betweenAreas[currentSeekIndex].getRandomPoint(GameEngine.GroundZeroLevel, out currInd);
			betweenAreas[currentSeekIndex].hideArea();
		}
		// The search is asynchronous; pathPoints, just emptied above, is filled leg by leg in
		// OnPathComplete.
		seeker.StartPath(currentFromPos, currentDestPos, OnPathComplete);
	}

	public void OnPathComplete (Path p) {
		Debug.Log ("Yey, we got a path back. Did it have an error? " + p.error);
		// Each leg is appended even when p.error is set. With two areas and the index at 0: the
		// reply for area 0 gives index 1 and starts the leg to area 1, index 2 equals the length
		// and starts the final leg, and index 3 exceeds it, so the points are used; with no areas
		// the first reply already exceeds the length.
		currentSeekIndex ++;
		List<Vector3> pieceVectors = new List<Vector3> ();
		pieceVectors.AddRange(p.vectorPath);
		pathPoints.AddRange(pieceVectors);
		if (currentSeekIndex < betweenAreas.Length) {
			currentFromPos = currentDestPos;
			int currInd;
			currentDestPos = betweenAreas[currentSeekIndex].getRandomPoint(GameEngine.GroundZeroLevel, out currInd);
			betweenAreas[currentSeekIndex].hideArea();
			seeker.StartPath(currentFromPos, currentDestPos, OnPathComplete);
		} else if (currentSeekIndex == betweenAreas.Length) {
			currentFromPos = currentDestPos;
			seeker.StartPath (currentFromPos, finalDestPos, OnPathComplete);
		} else if (currentSeekIndex > betweenAreas.Length) {
			handlePathPointsFound(pathPoints);
		}
	}

	protected void handlePathPointsFound(List<Vector3> points) {
		Debug.Log ("HAndling path found");
		initPathFromPoints (points);
		if (startImmediatelly) {
			startMove();
		}
	}

	public override void startMove() {
		// Setting the flag makes every later path completion, such as a periodic re-path, start
		// moving without another call.
		startImmediatelly = true;
		base.startMove ();
	}

	public override bool isAIUnit() {
		return true;
	}

	public void setBetweenArea(BetweenPointCube area) {
		// currentSeekIndex is not reset, so this area is used only while the index is still 0.
		betweenAreas = new BetweenPointCube[1];
		betweenAreas [0] = area;
	}

	public void setAttackDestination(Transform tr, bool immediate) {
		setRole (AIUnitRole.ATTACKER);
		if (immediate) {
			chaseTransform(tr);
		} else {
			setDestination (tr);
		}
	}

	public bool hasNoTarget() {
		return targetTransform == null;
	}

	public void setDestination(Transform dest) {
		targetTransform = dest;
	}

	public override void unitDynamicallySpawned() {
		startImmediatelly = true; // we don't need to call "START MOVE" on dynamically spawned units -
		// they will start moving automatically
	}

}
