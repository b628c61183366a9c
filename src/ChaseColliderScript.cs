/*
 * On trigger entry, an idle AI group starts chasing the nearest living group of another colour
 * found among the entering collider's ancestors.
 */
using UnityEngine;

public class ChaseColliderScript : MonoBehaviour {

	protected AIMapUnitGroup thisGroup;

	void Awake()
	{
		// Expects the AI group directly on the parent transform.
		this.thisGroup = this.transform.parent.GetComponent<AIMapUnitGroup>();
	}

	void OnTriggerEnter(Collider other)
	{
		if (!this.thisGroup.isAttacking())
		{
			if (other.gameObject.layer == GameEngine.UNIT_SELECTION_LAYER)
			{
				for (Transform parent = other.transform.parent; parent != null; parent = parent.parent)
				{
					MapUnitGroup group = parent.GetComponent<MapUnitGroup>();
					if (group != null && group.isAlive())
					{
						if (group.playerColor != thisGroup.playerColor)
						{
							thisGroup.startChase(group);
						}

						break;
					}
				}
			}
		}
	}
}
