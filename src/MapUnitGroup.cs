/*
 * Drives one unit on the battle map. It starts as an icon placed in the GUI and swaps to a 3D
 * model once it moves or fights, then follows a drawn path each frame while the battle runs. It
 * pauses when other units block it and resumes when they clear, trades hits with enemies, and
 * loses guns and manpower as its energy falls. Units coordinate by calling each other's methods to
 * keep three shared lists in step: blockers, blocked units and attackers. Awake reads the unit
 * data, and Start then resolves the owner and engine, creates the icon and scales energy by
 * technology; orders go startNewPath, addNextPositionToPath, endPath, startMove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// handleObjectMoving advances a unit only in MOVING. Blocking sets MOVE_PAUSED, and the unit
/// returns to MOVING when its last blocker clears; only destroyUnit sets DESTROYED.
/// </summary>
public enum MapUnitState { AWAITING_ORDER, DRAWING_PATH, ORDER_GIVEN, MOVING, MOVE_PAUSED, DESTROYED }

public class MapUnitGroup : MonoBehaviour {

	public UnitData unitData;

	/// <summary>
	/// Number of guns. Per-shot damage in handleEnemyHurted is divided by it, and it drops by one
	/// each time energy crosses nextDestroyValue; it must be nonzero by Start, because
	/// updateFactorsFromTechnology divides by it.
	/// </summary>
	public int manpower = 1;
	/// <summary>
	/// Captured in Awake from the inspector value; increaseEnergy never restores guns above it.
	/// </summary>
	protected int startManpower;

	protected GameObject graphicalModel;
	public GameObject iconModel;
	/// <summary>
	/// Pose taken from an icon already placed in the scene before it is replaced; the model later
	/// spawns at this same pose.
	/// </summary>
	protected Vector3 iconPosition = Vector3.zero;
	protected Quaternion iconRotation = Quaternion.identity;

	protected MapUnitState currentState;

	protected bool finishedPath = false;
	public UnitMovePath pathPrefab;
	protected UnitMovePath pathObject;

	/// <summary>
	/// Target that updateModelRotation slerps toward. It is found with LookAt, after which the old
	/// rotation is restored so the model turns gradually.
	/// </summary>
	protected Quaternion destinationRotation;
	protected float rotationSpeed = 2f;

	public bool isLeftSideUnit = true;

	public PlayerColor playerColor;

	public float currentEnergy = 0;
	protected bool modelAnimationOff = true;

	protected ModelHandler modelHandler;

	protected bool attacking = false;

	/// <summary>
	/// Seconds after the last attack ended during which a new attack keeps newOrderGiven; after
	/// that, starting an attack clears it.
	/// </summary>
	protected float attackStopTimeout = 3f;

	protected PlayerManager playerOwner;
	protected GameManager gameManager;
	protected bool energyShown = false;
	protected float unitTechnologyFactor = 1f;

	protected GameEngine gameEngine;

	/// <summary>
	/// Units this one has paused; they are released when this unit dies or leaves.
	/// </summary>
	protected List<MapUnitGroup> objectBlockedByMe;
	/// <summary>
	/// Units currently keeping this one paused; isBlocked is true while this list is non-empty.
	/// </summary>
	protected List<MapUnitGroup> objectBlockingMe;
	/// <summary>
	/// Units currently attacking this one; they are told to stop when it dies or leaves.
	/// </summary>
	protected List<MapUnitGroup> attackedBy;

	/// <summary>
	/// Energy worth one gun, and the energy level below which the next gun is lost.
	/// </summary>
	protected float gunDestroyedEnergyQuant = 0f;
	protected float nextDestroyValue = 0f;

	protected float unlockSmallTimeout = 0.001f;

	public Collider selectCollider;
	/// <summary>
	/// Set by startMove so that a unit which stops when attacking keeps following its new path
	/// until checkAttackStart clears the flag.
	/// </summary>
	protected bool newOrderGiven;

	/// <summary>
	/// If an icon was placed in the scene, its pose is kept and it is destroyed. A fresh icon for
	/// the player colour is made, but static objects, intro scenes and units with no icon prefab
	/// get the model directly.
	/// </summary>
	protected void instantiateIcon() {
		if(this.iconModel != null) {
			iconPosition = this.iconModel.transform.position;
			iconRotation = this.iconModel.transform.rotation;
			UnityEngine.Object.Destroy(this.iconModel);
		}
		GameObject iconPrefab = unitData.getIconPrefabForPlayer(playerColor);
		if(iconPrefab != null && !unitData.isStaticObject() && !gameEngine.isIntro) {
			this.iconModel = (GameObject)GameObject.Instantiate(iconPrefab, iconPosition, iconRotation);
			this.iconModel.transform.parent = this.transform;
			updateIcon();
		}
		else
			instantiateModel();
	}

	public bool hasModel() {
		return graphicalModel != null;
	}

	public void updateIcon() {
		if(iconModel != null) {
			gameEngine.placeIconInGUI(this.transform, iconModel, this.playerColor, isLeftSideUnit);
		}
	}

	/// <summary>
	/// Scales the icon to zero rather than destroying it; callers must check that iconModel is not
	/// null.
	/// </summary>
	protected void hideIcon() {
		ScaleObjectScript s1 = this.iconModel.GetComponent<ScaleObjectScript>();
		if(s1 != null) {
			s1.scaleObject(Vector3.zero, 1, true);
		}
	}

	/// <summary>
	/// Prefers the model, falls back to the icon, and returns null when neither exists.
	/// </summary>
	public Transform getCurrentToAimTransform() {
		if(graphicalModel != null)
			return graphicalModel.transform;
		if(iconModel != null)
			return iconModel.transform;
		return null;
	}

	/// <summary>
	/// Only the first call creates the model; later calls just hide the icon again. Units whose
	/// path leaves the screen jump to the first path point, read with zero speed and time.
	/// destinationRotation is set equal to the starting rotation, so the model does not turn at
	/// once.
	/// </summary>
	protected void instantiateModel() {
		if(iconModel != null) {
			hideIcon();
		}
		if(graphicalModel == null) {
			graphicalModel = (GameObject)GameObject.Instantiate(unitData.unitModelPrefab, iconPosition, iconRotation);
			graphicalModel.transform.parent = this.transform;
			if(unitData.pathGoesOutsideScreen && pathObject != null) {
				Vector3 vFirst;
				pathObject.getNextPositionOnPath(0f, out vFirst, 0f);
				this.transform.position = new Vector3(vFirst.x, this.transform.position.y, vFirst.z);
			}
			setInitialRotation();
			destinationRotation = graphicalModel.transform.rotation;
			modelHandler = graphicalModel.GetComponent<ModelHandler>();
			if(modelHandler != null) {
				modelHandler.setBelongsTo(playerColor);
			}
		}
	}

	public bool isBlocked() {
		return objectBlockingMe.Count > 0;
	}

	/// <summary>
	/// initFromUnitData sets the unscaled energy; Start later overwrites it with the
	/// technology-scaled maximum.
	/// </summary>
	void Awake() {
		initFromUnitData();
		objectBlockedByMe = new List<MapUnitGroup>();
		objectBlockingMe = new List<MapUnitGroup>();
		attackedBy = new List<MapUnitGroup>();
	}

	public bool isInfantry() {
		return getUnitType() == UnitType.INFANTRY;
	}

	public virtual void unitDynamicallySpawned() {

	}

	void Start() {
		initForStart();
	}

	protected void initForStart() {
		gameManager = GameManager.findGameManager();
		// The owner must be a PlayerManager on the direct parent. It is read before getOwner is
		// used on the next line.
		playerOwner = this.transform.parent.GetComponent<PlayerManager>();
		gameEngine = getOwner().getGameEngine();
		instantiateIcon();
		updateFactorsFromTechnology();
		currentSpeed = unitData.moveSpeed;
	}

	/// <summary>
	/// Scales energy and gun thresholds by the owner's tech level. Example: energy 100 with factor
	/// 1.2 gives 120, and with manpower 4 the quant is 30 and the next threshold 90, so guns are
	/// lost below 90, 60 and 30.
	/// </summary>
	protected void updateFactorsFromTechnology() {
		TechnologyType ty = getTechnologyTypeForUnit(unitData.unitType);
		PlayerManager owner = getOwner();
		float techLevelFactor = owner.getTechnologyLevelFactor(ty);
		unitTechnologyFactor = techLevelFactor;
		currentEnergy = getMaxEnergy();
		gunDestroyedEnergyQuant = currentEnergy / manpower;
		nextDestroyValue = currentEnergy - gunDestroyedEnergyQuant;
	}

	/// <summary>
	/// Unit types not listed fall back to infantry technology.
	/// </summary>
	protected TechnologyType getTechnologyTypeForUnit(UnitType tt) {
		switch(tt) {
		case UnitType.INFANTRY:
			return TechnologyType.INFANTRY;
		case UnitType.WEHICLE:
			return TechnologyType.WEHICLES;
		case UnitType.PLANE:
			return TechnologyType.PLANES;
		case UnitType.BUILDING:
			return TechnologyType.BUILDINGS;
		default:
			return TechnologyType.INFANTRY;
		}
	}

	protected void initFromUnitData() {
		unitData.initModelData();
		this.currentEnergy = unitData.energy;
		startManpower = manpower;
	}

	public virtual bool isAIUnit() {
		return false;
	}

	public void setCurrentState(MapUnitState state) {
		this.currentState = state;
	}

	/// <summary>
	/// Rejects static, AI and dead units, and units already moving along a path that leaves the
	/// screen.
	/// </summary>
	public bool canTakeANewPath() {
		return !unitData.isStaticObject() && !isAIUnit() && isAlive() && !(isMoving() && unitData.pathGoesOutsideScreen);
	}

	/// <summary>
	/// Replaces any old path. The first segment runs from the unit's own x and z, at
	/// firstPosition's height, to firstPosition.
	/// </summary>
	public void startNewPath(Vector3 firstPosition) {
		createNewPathInColor();
		Vector3 shifted = new Vector3(this.transform.position.x, firstPosition.y, this.transform.position.z);
		this.pathObject.initFirstSegment(shifted, firstPosition);
	}

	protected void createNewPathInColor() {
		if(pathObject != null) {
			Debug.Log("Destroy old path");
			UnityEngine.Object.Destroy(pathObject.gameObject);
		}
		pathObject = ((GameObject)GameObject.Instantiate(pathPrefab.gameObject, Vector3.zero, Quaternion.identity)).GetComponent<UnitMovePath>();
		pathObject.transform.parent = this.transform;
		pathObject.setPlayerColor(playerColor);
		Debug.Log("PAth created");
	}

	/// <summary>
	/// Builds the whole path in one call and leaves the unit in ORDER_GIVEN, ready for startMove.
	/// </summary>
	public void initPathFromPoints(List<Vector3> points) {
		createNewPathInColor();
		this.pathObject.fillWithPoints(points, 0.35f);
		endPath();
	}

	public void confirmPath() {
		setCurrentState(MapUnitState.DRAWING_PATH);
	}

	public void addNextPositionToPath(Vector3 nextPosition) {
		if(pathObject != null) {
			pathObject.addPathPosition(nextPosition);
		}
	}

	/// <summary>
	/// Requires a path to exist. Off-screen units get their path extended to half a unit beyond the
	/// bottom-left and top-right map corners.
	/// </summary>
	public void endPath() {
		Debug.Log("--------------- Path ended --------------");
		pathObject.endPath();
		if(unitData.pathGoesOutsideScreen) {
			Debug.Log("--------------- Extending path --------------");
			Vector3 start = this.gameEngine.getBottomLeftMapCorner();
			start -= new Vector3(0.5f, 0, .5f);
			Vector3 destination = this.gameEngine.getTopRightMapCorner();
			destination += new Vector3(0.5f, 0, .5f);
			pathObject.extendPath(start, destination);
		}
		setCurrentState(MapUnitState.ORDER_GIVEN);
	}

	public bool hasReadyToGoPath() {
		return currentState == MapUnitState.ORDER_GIVEN;
	}

	/// <summary>
	/// Moving the path under the owner stops it from following the unit's own transform. If
	/// startMoveOnPath fails, the method returns and the state is unchanged.
	/// </summary>
	public virtual void startMove() {
		if(pathObject != null) {
			newOrderGiven = true;
			this.pathObject.transform.parent = getOwner().transform;
			if(!this.pathObject.startMoveOnPath())
				return;
			Debug.Log("Start move");
			// When free, the unit moves at once and turns toward the second path vertex.
			if(!isBlocked()) {
				Debug.Log("Unit is no blocked so go!");
				setCurrentState(MapUnitState.MOVING);
				Vector3 secondV;
				if(graphicalModel != null && this.pathObject.getSecondVert(out secondV)) {
					Quaternion oldRot = graphicalModel.transform.rotation;
					Vector3 lookPos = new Vector3(secondV.x, graphicalModel.transform.position.y, secondV.z);
					Debug.Log("checking not blocks!");
					graphicalModel.transform.LookAt(lookPos);
					this.destinationRotation = graphicalModel.transform.rotation;
					graphicalModel.transform.rotation = oldRot;
				}
			}
			else {
				Vector3 secondV;
				if(graphicalModel != null && this.pathObject.getSecondVert(out secondV)) {
					Debug.Log("checking not blocks!");
					Quaternion oldRot = graphicalModel.transform.rotation;
					Vector3 lookPos = new Vector3(secondV.x, graphicalModel.transform.position.y, secondV.z);
					graphicalModel.transform.LookAt(lookPos);
					this.destinationRotation = graphicalModel.transform.rotation;
					graphicalModel.transform.rotation = oldRot;
					checkRotationNotBlocks();
					if(objectBlockingMe.Count == 0)
						setCurrentState(MapUnitState.MOVING);
					else
						setCurrentState(MapUnitState.MOVE_PAUSED);
				}
			}
			// The model appears at the start of the move, and the icon is hidden.
			instantiateModel();
		}
	}

	/// <summary>
	/// Optimistically resumes moving, waits tt seconds, then pauses again if any blocker remains.
	/// </summary>
	private IEnumerator checkIfStillBlocked(float tt) {
		setCurrentState(MapUnitState.MOVING);
		yield return new WaitForSeconds(tt);
		if(isBlocked()) {
			Debug.Log("Unit is blocked so wait!");
			setCurrentState(MapUnitState.MOVE_PAUSED);
		}
	}

	public bool shouldModelUpdate() {
		return gameEngine.isBattleStarted() && !isDestroyed();
	}

	void Update() {
		if(gameEngine != null && gameEngine.isBattleStarted())
			handleObjectMoving();
	}

	protected float slowDownSpeed = 3f;
	protected float pauseColliderOnAngleDelta = 25f;
	protected bool slowingDown = false;
	protected float destSpeed;
	protected float currentSpeed;
	protected float rayHigh = 0.2f;

	protected MapUnitGroup attackedEnemy;

	/// <summary>
	/// Moves only in MOVING, and only if the unit does not stop when attacking, is not attacking,
	/// or has a fresh order. modelAnimationOff makes the go and stop animations fire once per
	/// change.
	/// </summary>
	protected void handleObjectMoving() {
		if(currentState == MapUnitState.MOVING && (!this.unitData.stopsWhenAttacking || !this.attacking || this.newOrderGiven)) {
			updateSpeed();
			updateObjectPosition(pathObject);
			updateModelRotation();
			if(modelAnimationOff && modelHandler != null) {
				modelHandler.setModelGoing();
				modelAnimationOff = false;
			}
		}
		else if(!modelAnimationOff && modelHandler != null) {
			modelHandler.setModelStopped();
			modelAnimationOff = true;
		}
		// An attack ends as soon as the line of sight to the target is broken.
		if(this.attacking && attackedEnemy != null) {
			if(!this.isInAngleRange(attackedEnemy))
				this.checkAttackEnd(attackedEnemy);
		}
	}

	public int getUnitMoneyValue() {
		return this.unitData.moneyValue;
	}

	/// <summary>
	/// Eases speed toward the target each frame. With deltaTime 0.02 and rate 3, about 6% of the
	/// gap is closed per frame.
	/// </summary>
	protected void updateSpeed() {
		if(slowingDown) {
			currentSpeed = Mathf.Lerp(currentSpeed, destSpeed, Time.deltaTime * slowDownSpeed);
		}
		else {
			currentSpeed = Mathf.Lerp(currentSpeed, unitData.moveSpeed, Time.deltaTime * slowDownSpeed);
		}
	}

	/// <summary>
	/// When the path reports its end, the unit waits for orders, or is deleted if its path leaves
	/// the screen. Otherwise the model's target heading points at the new position.
	/// </summary>
	protected void updateObjectPosition(UnitMovePath path) {
		Vector3 resultObjectPosition = Vector3.zero;
		if(path != null && !path.getNextPositionOnPath(currentSpeed, out resultObjectPosition, Time.deltaTime)) {
			if(!unitData.pathGoesOutsideScreen) {
				setCurrentState(MapUnitState.AWAITING_ORDER);
			}
			else {
				deleteUnit();
			}
		}
		else if(graphicalModel != null){
			Quaternion oldRot = graphicalModel.transform.rotation;
			Vector3 lookPos = new Vector3(resultObjectPosition.x, graphicalModel.transform.position.y, resultObjectPosition.z);
			graphicalModel.transform.LookAt(lookPos);
			this.destinationRotation = graphicalModel.transform.rotation;
			graphicalModel.transform.rotation = oldRot;
		}
		this.transform.position = resultObjectPosition;
	}

	/// <summary>
	/// Faces the first path position, or else a child named WatchDirection. The model's own height
	/// is used in both cases, so only yaw changes.
	/// </summary>
	protected void setInitialRotation() {
		Vector3 firstVert;
		if(pathObject != null && pathObject.getNextPositionOnPath(unitData.moveSpeed, out firstVert, Time.deltaTime)) {
			Vector3 lookPos = new Vector3(firstVert.x, graphicalModel.transform.position.y, firstVert.z);
			graphicalModel.transform.LookAt(lookPos);
		}
		else {
			Transform watchTransform = this.transform.FindChild("WatchDirection");
			if(watchTransform != null) {
				firstVert = watchTransform.position;
				Vector3 lookPos = new Vector3(firstVert.x, graphicalModel.transform.position.y, firstVert.z);
				graphicalModel.transform.LookAt(lookPos);
			}
		}
	}

	protected void updateModelRotation() {
		if(graphicalModel != null) {
			graphicalModel.transform.rotation = Quaternion.Slerp(graphicalModel.transform.rotation, destinationRotation, Time.deltaTime * rotationSpeed);
		}
	}

	protected void checkRotationNotBlocks() {
		if(!shouldBlockByPauseCollider()) {
			Debug.Log("Clearing blocking objects");
			clearBlockingObjects();
		}
	}

	/// <summary>
	/// Returns true only when a model exists, the path is missing or ended, and the model is within
	/// 25 degrees of its target heading.
	/// </summary>
	public bool shouldBlockByPauseCollider() {
		if(graphicalModel != null) {
			if(pathObject != null && !pathObject.isEnded()) {
				return false;
			}
			if(Quaternion.Angle(graphicalModel.transform.rotation, destinationRotation) < pauseColliderOnAngleDelta) {
				return true;
			}
		}
		return false;
	}

	public float getMaxEnergy() {
		return this.unitData.energy * unitTechnologyFactor;
	}

	public bool isAlive() {
		return this.currentEnergy > 0;
	}

	public void forceModelVisible() {
		instantiateModel();
	}

	/// <summary>
	/// Needs positive damage against the enemy's type; planes can be attacked only while their
	/// model is shown.
	/// </summary>
	public bool canAttackUnit(MapUnitGroup enemy) {
		return this.unitData.getOneHitEnergyDecreaseAgainstUnit(enemy.getUnitType()) > 0 && (!enemy.isPlane() || enemy.hasModel());
	}

	/// <summary>
	/// Both units must be alive, this unit not slowing down, and the enemy in sight. Both models
	/// are revealed. Example: if the last attack ended at 10 s and it is now 12 s, that is within 3
	/// s, so newOrderGiven is kept.
	/// </summary>
	public bool checkAttackStart(MapUnitGroup enemy) {
		if(this.isAlive() && enemy.isAlive() && !slowingDown && this.isInAngleRange(enemy)) {
			if(this.canAttackUnit(enemy)) {
				forceModelVisible();
				enemy.forceModelVisible();
				startAttack(enemy);
				if(Time.time - this.lastAttackEndTime > this.attackStopTimeout) {
					this.newOrderGiven = false;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Casts a ray between the two units, raised by rayHigh; any obstacle hit breaks the line of
	/// sight. Off-screen path units are always treated as in range.
	/// </summary>
	public bool isInAngleRange(MapUnitGroup enemy) {
		if(unitData.pathGoesOutsideScreen || enemy.unitData.pathGoesOutsideScreen) {
			return true;
		}
		Vector3 high = rayHigh * Vector3.up;
		Vector3 from = this.transform.position + high;
		Vector3 myTo = enemy.transform.position + high;
		Vector3 dir = (myTo - from);
		float leng = dir.magnitude;
		RaycastHit hit;
		if(Physics.Raycast(from, dir, out hit, leng, InputHandler.obstacleColliderMask)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Registering with enemy.attackedBy lets the enemy stop this attack if it dies.
	/// </summary>
	protected void startAttack(MapUnitGroup enemy) {
		attacking = true;
		if(modelHandler != null) {
			modelHandler.attack(enemy);
			if(this.unitData.stopsWhenAttacking) {
				modelAnimationOff = true;
				modelHandler.setModelStopped();
			}
		}
		enemy.addAtackedBy(this);
		attackedEnemy = enemy;
	}

	protected void addAtackedBy(MapUnitGroup mp) {
		if(!attackedBy.Contains(mp))
			attackedBy.Add(mp);
	}

	protected void removeAttackedBy(MapUnitGroup mp) {
		if(attackedBy.Contains(mp))
			attackedBy.Remove(mp);
	}

	protected void endAttackForced() {
		if(attackedEnemy != null) {
			Debug.Log("Attack end");
			checkAttackEnd(attackedEnemy);
		}
	}

	/// <summary>
	/// Iterates over a copy because checkAttackEnd removes entries from attackedBy during the loop.
	/// </summary>
	protected void endAttackAllAttacking() {
		List<MapUnitGroup> copyList = new List<MapUnitGroup>();
		copyList.AddRange(attackedBy);
		foreach(MapUnitGroup mp in copyList) {
			mp.checkAttackEnd(this);
		}
		attackedBy.Clear();
	}

	public float getShootTimeout() {
		return this.unitData.getNextShootTimeout();
	}

	public bool isAttacking() {
		return attacking;
	}

	public UnitType getUnitType() {
		return this.unitData.unitType;
	}

	/// <summary>
	/// Resets its own attack only if the model handler is aiming at this enemy, but always
	/// unregisters from the enemy's attacker list.
	/// </summary>
	public void checkAttackEnd(MapUnitGroup enemy) {
		if(modelHandler != null && modelHandler.getAttackedUnit() == enemy) {
			hideEnergy();
			attacking = false;
			modelHandler.endAttack();
			lastAttackEndTime = Time.time;
			attackedEnemy = null;
		}
		enemy.removeAttackedBy(this);
	}

	protected float lastAttackEndTime = 0f;

	/// <summary>
	/// Ignored before the battle. One hit may remove several guns. Example: quant 30, threshold 90,
	/// energy 120 hit for 65 gives 55; the loop passes 90 and 60, so manpower drops by 2 and the
	/// threshold becomes 30.
	/// </summary>
	public void hurtBy(float val, Transform hurtSource) {
		if(gameEngine.isBattleStarted()) {
			decreaseEnergy(val);
			while(currentEnergy < nextDestroyValue) {
				if(modelHandler != null)
					modelHandler.destroyRandomGun(hurtSource);
				nextDestroyValue -= gunDestroyedEnergyQuant;
				manpower--;
			}
		}
	}

	/// <summary>
	/// Example: 55 energy over a quant of 30 gives 1, plus 1, so 2 guns.
	/// </summary>
	protected int getGunsNumberForEnergy(float energy) {
		return (int)(energy/gunDestroyedEnergyQuant) + 1;
	}

	protected void decreaseEnergy(float val) {
		currentEnergy -= val;
		if(currentEnergy < 0)
			currentEnergy = 0;
	}

	public PlayerManager getOwner() {
		return this.playerOwner;
	}

	public bool isDestroyed() {
		return currentState == MapUnitState.DESTROYED;
	}

	/// <summary>
	/// Disables selection and frees attackers and blocked units. It removes the unit from its owner
	/// as destroyed and plays the destruction, then destroys the object after 2 seconds.
	/// </summary>
	public void destroyUnit(Transform destroySource) {
		Debug.Log("DEstroying unit!");
		this.selectCollider.isTrigger = true;
		this.selectCollider.enabled = false;
		currentEnergy = 0;
		endAttackAllAttacking();
		setCurrentState(MapUnitState.DESTROYED);
		revealAllBlockedObjectsOnDeath();
		gameManager.playSound(unitData.dieSound, this.audio);
		playerOwner.removeUnit(this, true);
		if(modelHandler != null)
			modelHandler.playDestroy(destroySource);
		else
			UnityEngine.Object.Destroy(graphicalModel);
		if(pathObject != null) {
			Debug.Log("Destroying path");
			UnityEngine.Object.Destroy(pathObject.gameObject);
		}
		UnityEngine.Object.Destroy(this.gameObject, 2f);
		hideEnergy();
	}

	public void removePath() {
		if(pathObject != null) {
			Debug.Log("Destroying path");
			UnityEngine.Object.Destroy(pathObject.gameObject);
		}
	}

	/// <summary>
	/// Used when a unit leaves the screen. Unlike destroyUnit, it passes false to removeUnit and
	/// destroys the object immediately.
	/// </summary>
	protected void deleteUnit() {
		hideEnergy();
		playerOwner.removeUnit(this, false);
		endAttackAllAttacking();
		revealAllBlockedObjectsOnDeath();
		UnityEngine.Object.Destroy(this.gameObject);
	}

	/// <summary>
	/// The two checks are independent, so both units can be destroyed.
	/// </summary>
	public void handleObjectCollidingUnit(MapUnitGroup otherUn) {
		if(unitData.isDestroyedBy(otherUn.unitData.unitType)) //will destroy me
			destroyUnit(otherUn.transform);
		if(otherUn.unitData.isDestroyedBy(unitData.unitType)) //will destroy other unit
			otherUn.destroyUnit(this.transform);
	}

	/// <summary>
	/// Stops the unit without harm and drops its path, so later updates no longer follow it.
	/// </summary>
	public void handleObjectCollidingObstacle(GameObject obstacle) {

		Debug.Log("Hanbdling obstacle!");
		setCurrentState(MapUnitState.AWAITING_ORDER); //stop but do not destroy
		if(pathObject != null) {
			Debug.Log("destroy path!");
			UnityEngine.Object.Destroy(pathObject.gameObject);
			pathObject = null;
		}
	}

	public bool isBuilding() {
		return unitData.unitType == UnitType.BUILDING;
	}

	public bool isMoving() {
		return currentState == MapUnitState.MOVING;
	}

	public bool isEnergyShown() {
		return energyShown;
	}

	public float getCurrentEnergy() {
		return currentEnergy;
	}



	public void showEnergy() {
		if(!energyShown) {
			energyShown = true;
			gameEngine.showEnergy(this);
		}
	}

	public void hideEnergy() {
		if(energyShown) {
			energyShown = false;
			gameEngine.hideEnergy(this);
		}
	}

	/// <summary>
	/// Damage per shot is base times tech factor divided by current manpower. Example: base 20,
	/// manpower 4, factor 1.5 gives 7.5. The attacker ends its attack and the owner is notified
	/// before the enemy is destroyed.
	/// </summary>
	public void handleEnemyHurted(MapUnitGroup enemy) {
		if(!enemy.isAlive()) {
			checkAttackEnd(enemy);
			return;
		}
		enemy.showEnergy();
		playShootSound();
		float oneFullHit = unitData.getOneHitEnergyDecreaseAgainstUnit(enemy.getUnitType());
		oneFullHit /= manpower;
		oneFullHit *= this.unitTechnologyFactor;
		enemy.hurtBy(oneFullHit, this.transform);
		if(!enemy.isAlive()) {
			checkAttackEnd(enemy);
			getOwner().notifyEnemyKilled();
			enemy.destroyUnit(this.transform);
			Debug.Log("NOTIFYING ENEMY KILLED!!!");
		}
	}

	/// <summary>
	/// The result is rounded to a whole number.
	/// </summary>
	public float getMultiplayedFactorAgainstUnitType(UnitType type) {
		return Mathf.RoundToInt(unitData.getHitEnergyValue(type) * this.unitTechnologyFactor);
	}

	public void playShootSound() {
		gameManager.playSound(unitData.shootSound, this.audio);
	}

	public float getUnitTechnologyFactor() {
		return this.unitTechnologyFactor;
	}

	public float getStartManpower() {
		return this.startManpower;
	}

	/// <summary>
	/// Mines and air raids take damage from the dropping player's tech level. Other projectiles
	/// divide base damage by the shooter's starting manpower and scale it by the shooter's tech
	/// factor. The isDestroyed check lets the kill be counted only once.
	/// </summary>
	public void hurtByProjectile(Transform projectile, MapUnitGroup projectileOwner, PlayerManager pmOwner, UnitData ud) {
		float forceDestroy = ud.getOneHitEnergyDecreaseAgainstUnit(this.getUnitType());
		if(ud.isMine()) {
			forceDestroy = TechnologyLevels.MINE_DEMAGE_BASE * pmOwner.getTechnologyLevelFactor(TechnologyType.MINE);
			Debug.Log("HAs MINE quant: " + forceDestroy);
		}
		else if(ud.isAirRaid()) {
			forceDestroy = TechnologyLevels.AIRRAID_DEMAGE_BASE * pmOwner.getTechnologyLevelFactor(TechnologyType.BOMBS);
			Debug.Log("HAs BOMBS quant: " + forceDestroy);
		}
		else if(projectileOwner != null) {
			forceDestroy /= projectileOwner.getStartManpower();
			forceDestroy *= projectileOwner.getUnitTechnologyFactor();
		}
		if(forceDestroy > 0) {
			showEnergy();
			hurtBy(forceDestroy, projectile);
		}
		if(!isAlive() && !isDestroyed()) {
			if(pmOwner != null) {
				pmOwner.notifyEnemyKilled();
			}
			destroyUnit(projectile);
			Debug.Log("NOTIFYING ENEMY KILLED BY PROJECTILE!!!");
		}
	}

	public bool isPlane() {
		return this.unitData.unitType == UnitType.PLANE;
	}

	/// <summary>
	/// Only living blockers matter, and only for units that stop when attacking. Types listed as
	/// not blocking are ignored when they are enemies or planes. Buildings stop the unit outright;
	/// other units register on both sides and pause a moving unit.
	/// </summary>
	public virtual void handleObjectIsBlockedBy(MapUnitGroup un) {
		if(un.isAlive() && unitData.stopsWhenAttacking) {
			if(unitData.isNotBlockedBy(un.getUnitType()) && (playerColor != un.playerColor || un.isPlane())) {
				return;
			}
			Debug.Log("Handling object blockedd");
			if(un.isBuilding()) {
				Debug.Log("Handling collided with building...");
				handleObjectCollidingObstacle(un.gameObject);
			}
			else {
				if(!this.objectBlockingMe.Contains(un)) {
					objectBlockingMe.Add(un);
				}
				un.addObjectBlocking(this);
				if(currentState == MapUnitState.MOVING)
					setCurrentState(MapUnitState.MOVE_PAUSED);
			}
		}
	}

	public void addObjectBlocking(MapUnitGroup mun) {
		if(!objectBlockedByMe.Contains(mun)) {
			objectBlockedByMe.Add(mun);
		}
	}

	public void revealAllBlockedObjectsOnDeath() {
		foreach(MapUnitGroup mun in objectBlockedByMe) {
			mun.handleObjectNotBlockedBy(this);
		}
	}

	/// <summary>
	/// Drops every blocker at once and resumes the unit if it was paused.
	/// </summary>
	public void clearBlockingObjects() {
		objectBlockingMe.Clear();
		if(currentState == MapUnitState.MOVE_PAUSED) {
			Debug.Log("Handling object NOTblockedd");
			setCurrentState(MapUnitState.MOVING);
		}
	}

	/// <summary>
	/// Resumes only when the last blocker is removed and the unit was paused.
	/// </summary>
	public void handleObjectNotBlockedBy(MapUnitGroup otherUn) {
		if(objectBlockingMe.Contains(otherUn)) {
			objectBlockingMe.Remove(otherUn);
			Debug.Log("Number of blocking objects: " + objectBlockingMe.Count + " state: " + currentState);
			if(objectBlockingMe.Count == 0 && currentState == MapUnitState.MOVE_PAUSED) {
				Debug.Log("Handling object NOTblockedd");
				setCurrentState(MapUnitState.MOVING);
			}
		}
	}

	/// <summary>
	/// Heals by CURE_BASE scaled by the owner's health tech level.
	/// </summary>
	protected void applyAdditionalHealth() {
		float healthLevel = getOwner().getTechnologyLevelFactor(TechnologyType.HEALT);
		increaseEnergy(healthLevel * TechnologyLevels.CURE_BASE);
	}

	/// <summary>
	/// Energy is capped at its maximum. Example: quant 30, start 4, energy 55 plus 40 gives 95, so
	/// 95/30+1 = 4 guns and a threshold of 90.
	/// </summary>
	protected void increaseEnergy(float val) {
		currentEnergy += val;
		if(this.currentEnergy > getMaxEnergy())
			currentEnergy = getMaxEnergy();
		// Guns, manpower and the next loss threshold come back together, never above the start.
		int forceGunsNumber = Mathf.Min(getGunsNumberForEnergy(currentEnergy), startManpower);
		manpower = forceGunsNumber;
		nextDestroyValue = (manpower - 1) * gunDestroyedEnergyQuant;
		if(modelHandler != null)
			modelHandler.forceGunsNumber(forceGunsNumber);
	}

	/// <summary>
	/// A health drop works only for a non-AI owner; it heals and uses up one item even when the
	/// ground check fails. Fog and bombs are placed only where the drop hits the ground. Each
	/// handled drop notifies the DraggedGUIItem on the dragged object's parent.
	/// </summary>
	void OnEZDragDrop(EZDragDropParams parms) {
		Debug.Log("Drag dropppppp event!");
		if(parms.evt == EZDragDropEvent.Dropped) {
			DraggedItemData did = (DraggedItemData)parms.dragObj.Data;
			bool dropHandled = false;
			if(did.type == TechnologyType.HEALT && !getOwner().isAIPlayerManager()) {
				dropHandled = true;
				applyAdditionalHealth();
				getOwner().getPlayerManagerData().decreaseSpecialItemNumber(TechnologyType.HEALT, 1);
				Vector3 inPosition;
				if(gameEngine.checkGUIElementDroppedOnGround(parms.dragObj.transform.position, out inPosition, false)) {
					createHealthParticle(inPosition);
					gameManager.playSound(gameManager.healthSound, this.audio);
				}
			}
			else if(did.type == TechnologyType.FOG) {
				Vector3 inPosition;
				if(gameEngine.checkGUIElementDroppedOnGround(parms.dragObj.transform.position, out inPosition, false)) {
					gameEngine.createFogInPosition(inPosition, gameEngine.getNormalPlayerManager());
					dropHandled = true;
				}
			}
			else if(did.type == TechnologyType.BOMBS) {
				Vector3 inPosition;
				if(gameEngine.checkGUIElementDroppedOnGround(parms.dragObj.transform.position, out inPosition, false)) {
					gameEngine.createAirRaid(inPosition, gameEngine.getNormalPlayerManager());
					dropHandled = true;
				}
			}
			if(dropHandled) {
				parms.dragObj.DropHandled = true;
				Debug.Log(parms.dragObj.name + " was dropped!");
				DraggedGUIItem di = parms.dragObj.transform.parent.GetComponent<DraggedGUIItem>();
				di.handleItemDropped();
			}
		}
	}

	protected void createHealthParticle(Vector3 poss) {
		GameObject healthPart = (GameObject)GameObject.Instantiate(gameManager.healthParticle, poss, Quaternion.identity);
		healthPart.transform.parent = gameEngine.getNormalPlayerManager().transform;
	}


	/// <summary>
	/// Target speed is moveSpeed divided by three times factor, so 6 with factor 1 gives 2. Turning
	/// it on ends the current attack, and checkAttackStart refuses new ones; turning it off lets
	/// updateSpeed ease back to moveSpeed.
	/// </summary>
	public void setSlowDown(bool flag, float factor) {
		slowingDown = flag;
		this.destSpeed = unitData.moveSpeed / (3f*factor);
		Debug.Log("slow down: " + slowingDown);
		if(slowingDown) {
			endAttackForced();
		}
	}
}
