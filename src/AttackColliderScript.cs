/*
 * Lets a unit group react to enemies in its trigger range. Start finds the owning MapUnitGroup
 * among the ancestors. While idle, OnTriggerStay asks it to attack a group of another colour, and
 * while attacking, OnTriggerExit tells it which group left.
 */
using UnityEngine;

public class AttackColliderScript : MonoBehaviour {
	
	protected MapUnitGroup thisGroup;
	
	// Use this for initialization
	void Start () {
		for (Transform parent = this.transform.parent; parent != null; parent = parent.parent)
		{
			this.thisGroup = parent.GetComponent<MapUnitGroup>();
			if (this.thisGroup != null)
			{
				break;
			}
		}
	}
	
	void OnTriggerStay(Collider other)
	{
		if (this.thisGroup != null && !this.thisGroup.isAttacking())
		{
			if (other.gameObject.layer == GameEngine.UNIT_SELECTION_LAYER)
			{
				for (Transform parent = other.transform.parent; parent != null; parent = parent.parent)
				{
					MapUnitGroup group = parent.GetComponent<MapUnitGroup>();
					if (group != null)
					{
						if (group.playerColor != thisGroup.playerColor)
						{
							thisGroup.checkAttackStart(group);
						}
						// Stops at the nearest ancestor group even when it has this group's
						// colour, so higher ancestors are never checked.
						break;
					}
				}
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (this.thisGroup != null && this.thisGroup.isAttacking())
		{
			if (other.gameObject.layer == GameEngine.UNIT_SELECTION_LAYER)
			{
				for (Transform parent = other.transform.parent; parent != null; parent = parent.parent)
				{
					MapUnitGroup group = parent.GetComponent<MapUnitGroup>();
					if (group != null)
					{
						thisGroup.checkAttackEnd(group);
						break;
					}
				}
			}
		}
	}
}
