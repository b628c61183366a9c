/*
 * Breaks an object apart. Each child renderer's object gets a rigidbody and collider if it lacks
 * them and is pushed by an explosion force. After a random delay it loses its collider and is
 * destroyed two seconds later. The root object is destroyed two seconds after the longest delay,
 * taking any remaining pieces with it.
 */
using UnityEngine;
using System.Collections;

public class DestructedHull : MonoBehaviour {

	public float destructionStrength = 200;
	protected float defaultMass = 1;
	public float upStrength = 1;
	public float explosionRadius = 1;
	protected float liveTimeFactor = 4;
	
	protected float destructionTimeout = 0;
	
	public virtual void applyDestruction(Vector3 explosionStart)
	{
		float maxTimeout = 0;
		Renderer[] rends = this.GetComponentsInChildren<Renderer>();
		for (int i =0; i < rends.Length; i++)
		{
			GameObject mainObject = rends[i].gameObject;
			Renderer selectedRenderer = rends[i];
			// Each piece is moved to the default layer before it flies off.
			mainObject.layer = 0;
			if (selectedRenderer != null)
			{
				Rigidbody rigidbody = mainObject.GetComponent<Rigidbody>();
				if (rigidbody == null)
				{
					rigidbody = mainObject.AddComponent<Rigidbody>();
					rigidbody.mass = this.defaultMass;
				}
				
				Collider col = mainObject.GetComponent<Collider>();
				if (col == null)
				{
					BoxCollider boxCol = mainObject.AddComponent<BoxCollider>();
					rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
					rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
					
					col = boxCol;
				}
				rigidbody.useGravity = true;
				rigidbody.isKinematic = false;
				
				// The explosion centre sits half the radius from this object's position toward
				// explosionStart; a zero difference stays unnormalized, which puts the centre on
				// the object itself.
				Vector3 normalDif = explosionStart - this.transform.position;
				if (normalDif != Vector3.zero)
				{
					normalDif.Normalize();
				}
				rigidbody.AddExplosionForce(destructionStrength, this.transform.position + normalDif * explosionRadius / 2, explosionRadius, upStrength);
				
				// With liveTimeFactor 4 the delay is Random.value * 4 + 2, so from 2 to 6 seconds.
				float timeout = Random.value * liveTimeFactor + liveTimeFactor / 2;
				if (timeout > maxTimeout)
				{
					maxTimeout = timeout;
				}
				StartCoroutine(this.hideElement(timeout, mainObject));
			}
		}
		Object.Destroy(this.gameObject, maxTimeout + 2);
	}
	
	protected IEnumerator hideElement(float timeout, GameObject gob)
	{
		yield return new WaitForSeconds(timeout);
		Collider col = gob.GetComponent<Collider>();
		if (col != null)
		{
			Object.Destroy(col);
		}
		Object.Destroy(gob, 2);
	}
	
	public void setElementsMaterial(Material mat)
	{
		Renderer[] rends = this.GetComponentsInChildren<Renderer>();
		foreach(Renderer rend in rends)
		{
			rend.material = mat;
		}
	}
}
