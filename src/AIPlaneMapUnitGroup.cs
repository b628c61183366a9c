/*
 * Plans a plane's flight as a list of ground-level waypoints and passes it to
 * handlePathPointsFound. Start chooses one of two routes. A target list given through
 * setTransformsToKill wins; otherwise the single targetTransform is used. With a target list, the
 * route runs from the plane through one random point in each between-area and then over every
 * target in order. Chasing a unit met later is allowed only while neither route source is set.
 */
using UnityEngine;
using Pathfinding;

using System.Collections.Generic;

public class AIPlaneMapUnitGroup : AIMapUnitGroup {

	protected System.Collections.Generic.List<Transform> transformsToKill;

	private void Start() {
		initForStart();

		if (unitRole == AIUnitRole.DEFENDER) {
			removeBetweenAreas();
		}

		seeker = GetComponent<Seeker>();

		if (transformsToKill != null) {
			initWithTransforms(transformsToKill);
		} else if (targetTransform != null) {
			findPathToTransform(targetTransform);
		}

	}

	/// <summary>
	/// Start reads this list only once, so it must be set before Start runs to shape the route. Any
	/// non-null list also makes startChase ignore every unit.
	/// </summary>
	public void setTransformsToKill(List<Transform> targets) {
		transformsToKill = targets;
	}

	protected void initWithTransforms(List<Transform> targets) {
		List<Vector3> pathPoints = new List<Vector3>();
		pathPoints.Add(new Vector3(transform.position.x, GameEngine.GroundZeroLevel, transform.position.z));
		
		// Example: two between-areas and three targets give six points, in this order: the start,
		// two random area points, then the three targets. The area index that comes back is not
		// used.
		foreach (BetweenPointCube area in betweenAreas) {
			int areaIndex = 0;
			pathPoints.Add(area.getRandomPoint(GameEngine.GroundZeroLevel, out areaIndex));
		}
		
		foreach (Transform tr in targets) {
			Vector3 trp = new Vector3(tr.position.x, GameEngine.GroundZeroLevel, tr.position.z);
			pathPoints.Add(trp);
		}
		
		handlePathPointsFound(pathPoints);
	}

	public override void startChase(MapUnitGroup mp) {
		if (targetTransform == null && transformsToKill == null) {
			if (canAttackUnit(mp)) {
				if (unitData.pathGoesOutsideScreen && isMoving()) {	//paths that go outside screen can not be changed at this moment
					return;
				}

				chaseTransform(mp.transform);
			}
		}
	}

	public override void findPathToTransform(Transform tr) {
		List<Vector3> pathPoints = new List<Vector3>();
		pathPoints.Add(new Vector3(transform.position.x, GameEngine.GroundZeroLevel, transform.position.z));

		Vector3 trp = new Vector3(tr.position.x, GameEngine.GroundZeroLevel, tr.position.z); 
		pathPoints.Add(trp);

		handlePathPointsFound(pathPoints);
	}




}
