/*
 * Turns an animated soldier into a ragdoll. Start keeps the ragdoll bodies kinematic and without
 * gravity. applyDestruction removes the animation and the listed objects, hands the bodies to
 * physics, pushes the main body away from explosionStart and destroys the soldier after
 * deathTimeout seconds, skipping the base class breakup.
 */
using UnityEngine;

public class DestructedSoldier : DestructedHull {

	public Rigidbody[] ragdollBodies;
	public Rigidbody bodyRigidbody;
	public Animation anim;
	protected float deathTimeout = 4;
	public GameObject[] elementsToRemoveWhenDestructed;

	public override void applyDestruction (Vector3 explosionStart)
	{
		anim.Stop();
		
		Object.Destroy(anim);
		for (int i= 0; i < elementsToRemoveWhenDestructed.Length;i++)
		{
			Object.Destroy(elementsToRemoveWhenDestructed[i]);
		}
		for (int i = 0; i < ragdollBodies.Length; i++)
		{
			ragdollBodies[i].isKinematic = false;
			ragdollBodies[i].useGravity = true;
		}
		Vector3 normalDif = explosionStart - this.transform.position;
		normalDif.Normalize();
		Debug.Log("Adding explosion force!!!");
		
		bodyRigidbody.AddExplosionForce(destructionStrength, this.transform.position + normalDif * explosionRadius / 2, explosionRadius, upStrength);
		Object.Destroy(this.gameObject, deathTimeout);
	}
	
	void Start()
	{
		for (int i = 0; i < ragdollBodies.Length; i++)
		{
			ragdollBodies[i].isKinematic = true;
			ragdollBodies[i].useGravity = false;
		}
	}

}
