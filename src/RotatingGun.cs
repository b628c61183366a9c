/*
 * Controls one turret: setAimTo computes a level target rotation, tryShoot turns toward it and
 * fires once the gun is aligned and the owner's cooldown has passed, and checkGoingBack returns
 * the gun to its rest rotation when idle. Each shot fires from the main point at once and from
 * every additional point after growing delays. Destruction either breaks the gun into pieces or
 * removes it.
 */
using UnityEngine;
using System.Collections;

public class RotatingGun : MonoBehaviour {

	public Quaternion destRotation;
	public float gunRotationSpeed = 1f;

	public float lastShootTime;
	public float attackAngleRange = 20f;
	protected float projectileAttackAngleRange;

	/// <summary>
	/// Degrees within which the gun counts as back at rest.
	/// </summary>
	protected float backAngleDelta = 1f;

	public float additionalStartTimeout = 0.2f;
	protected float particleTimeout = 1f;

	protected bool aiming = false;
	protected bool isInDefaultPosition = true;
	public bool gunRotating = true;

	public GameObject shootParticle;
	public Transform shootStartPoint;
	public Transform[] additionalShootStartPoints;

	protected Quaternion defaultLocalRotation;

	public bool gunUsingProjectile;

	public Renderer[] renderersToSetMaterial;
	public Animation goAnimation;
	protected bool destroyed;
	public float animationSpeedFactor = 1f;

	// Use this for initialization
	void Awake () {
		defaultLocalRotation = transform.localRotation;
		if (goAnimation != null) {
			foreach (AnimationState state in goAnimation) {
				state.speed = animationSpeedFactor;
			}
		}
		// Projectile guns must be aligned three times more tightly, e.g. a 20 degree range gives
		// about 6.7 degrees.
		projectileAttackAngleRange = attackAngleRange / 3f;
	}


	public void setMaterial(Material mat) {
		foreach (Renderer rend in renderersToSetMaterial) {
			rend.material = mat;
		}
	}

	public void setGoing() {
		if (goAnimation != null) {
			goAnimation.Play();
		}
	}

	public void setStop() {
		if (goAnimation != null) {
			goAnimation.Stop();
		}
	}

	public void setAimTo(Vector3 lookAtPosition) {
		aiming = true;
		if (gunRotating) {
			Quaternion saveRot = transform.rotation;
			// The target's height is replaced by the gun's own, so the gun turns only
			// horizontally; LookAt computes the rotation, which is stored and then undone, because
			// the turn happens gradually in tryShoot.
			Vector3 lookAtVect = new Vector3(lookAtPosition.x, transform.position.y, lookAtPosition.z);
			transform.LookAt(lookAtVect);
			destRotation = transform.rotation;
			transform.rotation = saveRot;
			isInDefaultPosition = false;
		}
	}

	public void endShoot() {
		aiming = false;
	}

	public bool tryShoot(MapUnitGroup unit, Transform enemy) {
		if (aiming) {
			if (gunRotating) {
				transform.rotation = Quaternion.Slerp (transform.rotation, destRotation, Time.deltaTime * gunRotationSpeed);
			}
			// The gun fires when aligned within this tolerance, or at once if it does not rotate,
			// and only after getShootTimeout seconds since its last shot.
			float rotError = gunUsingProjectile ? projectileAttackAngleRange : attackAngleRange;
			if (!gunRotating || (Quaternion.Angle (destRotation, transform.rotation) < rotError)) {
				if (Time.time - lastShootTime > unit.getShootTimeout()) {
					GameObject particle = (GameObject) Instantiate(shootParticle, shootStartPoint.position, shootStartPoint.rotation);
					if (gunUsingProjectile) {
						Projectile part = particle.GetComponent<Projectile>();
						part.setProjectileOwner(unit);
						part.shootTo(enemy);
						unit.playShootSound();
					} else {
						ParticleEmitter partEmitter = particle.GetComponent<ParticleEmitter> ();
						partEmitter.emit = true;
						if (particleTimeout >= 0) {
							Destroy (particle, particleTimeout);
						}
					}
					// Additional shoots
					float currTimeout = additionalStartTimeout;
					for (int i = 0; i < additionalShootStartPoints.Length; i++) {
						StartCoroutine(scheduledProjectileStart(currTimeout, additionalShootStartPoints[i], enemy, unit));
						currTimeout += additionalStartTimeout;
					}

					lastShootTime = Time.time;
					// Only non-projectile shots return true, so the caller counts their hit
					// immediately.
					return !gunUsingProjectile;
				}
			}
		}
		return false;
	}

	IEnumerator scheduledProjectileStart(float time, Transform pos, Transform enemy, MapUnitGroup unit) {
		yield return new WaitForSeconds(time);
		// Unity reports a destroyed target as null, so delayed shots at a dead enemy are skipped.
		if (enemy == null)
			yield break;
		GameObject particle = (GameObject) Instantiate(shootParticle, pos.position, pos.rotation);
		if (gunUsingProjectile) {
			Projectile part = particle.GetComponent<Projectile>();
			part.setProjectileOwner(unit);
			part.shootTo(enemy);
			unit.playShootSound();
		} else {
			ParticleEmitter partEmitter = particle.GetComponent<ParticleEmitter> ();
			partEmitter.emit = true;
			if (particleTimeout >= 0) {
				Destroy (particle, particleTimeout);
			}
		}
	}

	public void checkGoingBack() {

		if (gunRotating && !isInDefaultPosition) {
			transform.localRotation = Quaternion.Slerp (transform.localRotation, 
			                                                 defaultLocalRotation, Time.deltaTime * gunRotationSpeed);
			// Once within backAngleDelta the gun is marked at rest and stops easing.
			if (Quaternion.Angle (defaultLocalRotation, transform.localRotation) < backAngleDelta) {
				isInDefaultPosition = true;
			}
		}
	}

	public bool isDestroyed() {
		return destroyed;
	}

	public void playDestroy(Transform destSource) {
		destroyed = true;
		// When the gun can break into pieces, the explosion origin is the source, else the parent,
		// else the gun itself, and the gun is detached; the flag is set first so callers skip this
		// gun.
		DestructedHull destr = GetComponent<DestructedHull> ();
		if (destr != null) {
			Vector3 expPos = transform.position;
			if (destSource != null) {
				expPos = destSource.position;
			} else if (transform.parent != null) {
				expPos = transform.parent.position;
			}
			destr.applyDestruction (expPos);
			transform.parent = null;
		} else {
			Destroy(gameObject);
		}
	}

}
