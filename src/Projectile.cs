/*
 * Moves a physics projectile toward a target and makes it explode on its first accepted hit.
 * Collisions go through handleCollision, which ignores the owner's own unit and other projectiles.
 * The first accepted hit hurts the struck unit directly and records it with the explosion collider
 * so it is not hurt twice, then calls explode. explode enables the area collider, spawns the
 * effect, freezes the body and schedules removal. Without any hit, the object is destroyed after
 * maxLifetime.
 */
using UnityEngine;



public class Projectile : MonoBehaviour {
    protected float energyQuant;

	public GameObject explosionPrefab;
	public GameObject modelObject;

	protected float modelDestroyTimeout;
	protected float explosionDestroyTimeout=2f;

	public Collider explosionCollider;
    
	public float maxLifetime = 6f;

    private bool collided;
    
    protected MapUnitGroup projectileOwner;
	public UnitData projectileOwnerData;
	public PlayerManager pmOwner;

	public AudioClip explosionClip;

	public float startForce;
	public bool positionToTarget;
	
	protected ProjectileExplodeCollider explodeCollid;

    void Awake() {
		// The area trigger stays off until explode, so nothing takes splash damage during flight.
		explosionCollider.enabled = false;
		if (projectileOwnerData != null) {
			projectileOwnerData.initModelData();
		}
		explodeCollid = explosionCollider.GetComponent<ProjectileExplodeCollider>();
    }

	private void Start() {
        if (maxLifetime > 0) {
            Destroy(gameObject, maxLifetime);
        }
	}

	public virtual void shootTo(Transform tr) {
		Rigidbody rg = GetComponent<Rigidbody>();
		if (rg != null) {
			UnityEngine.Debug.Log("Position of me and target: "+transform.position+" "+tr.position);
			// Aims 0.1 units above the target's pivot.
			Vector3 target = tr.position + (0.1f*Vector3.up);
			Vector3 direction = (target - transform.position).normalized;

			if (positionToTarget) {
				transform.LookAt(tr);
			}

			rg.AddForce(direction * startForce);
		}
	}

    /// <summary>
    /// Also copies the owner's unit data and player, which hurtUnit passes along together with the
    /// owner.
    /// </summary>
    public void setProjectileOwner(MapUnitGroup projectileO) {
        projectileOwner = projectileO;
        projectileOwnerData = projectileOwner.unitData;
		pmOwner = projectileOwner.getOwner();
    }

    public bool isOwner(MapUnitGroup gr) {
        return gr == projectileOwner;
    }

	public void setPlayerManagerOwner(PlayerManager pm) {
		pmOwner = pm;
	}

	protected void explode() {
		GameManager gm = GameManager.findGameManager();
		gm.playSound(explosionClip, audio);

		explosionCollider.enabled = true;
		Destroy(modelObject, modelDestroyTimeout);
		GameObject gob = (GameObject)Instantiate(explosionPrefab, transform.position, transform.rotation);
		gob.transform.parent = null;
		Destroy(gameObject, explosionDestroyTimeout);

		Rigidbody rg = GetComponent<Rigidbody>();
		if (rg != null) {
			rg.isKinematic = true;
		}

	}

    public void hurtUnit(MapUnitGroup unit) {
		unit.hurtByProjectile(transform, projectileOwner, pmOwner, projectileOwnerData);
    }

    public void handleCollision(GameObject collidedGm) {
		MapUnitGroup otherPar = getUnitParent(collidedGm.transform);

        if (!collided) {
            // A projectile without an owner unit can hit anything. The hit unit may be null for
            // scenery, and scenery still counts as a hit.
            if (projectileOwner == null || projectileOwner != otherPar) {
                if (collidedGm.layer != GameEngine.PROJECTILE_LAYER) {
					UnityEngine.Debug.Log("Collided with: "+collidedGm.name);
					handleProjectileDestroyedOn(otherPar);
                }
            }
        }
    }

	public void handleProjectileDestroyedOn(MapUnitGroup otherPar) {
		if (!collided) {
			collided = true;
			// explodeCollid is null when the explosion collider has no ProjectileExplodeCollider;
			// the projectile then only explodes and deals no direct damage.
			if (otherPar != null && explodeCollid!=null) {
				UnityEngine.Debug.Log("add hurted");
				hurtUnit(otherPar);
				addHurtedUnit(otherPar);
			}
			
			explode();
		}
	}

	public void addHurtedUnit(MapUnitGroup gr) {
		explodeCollid.addHurtedUnit(gr);
	}

    private void OnCollisionEnter(Collision collider) {
        handleCollision(collider.gameObject);
    }

    public MapUnitGroup getProjectileOwner() {
        return projectileOwner;
    }
	
	/// <summary>
	/// Walks up from tr through its parents and returns the first MapUnitGroup found, or null after
	/// passing the root.
	/// </summary>
	public MapUnitGroup getUnitParent(Transform tr){
		Transform actTr = tr;

		MapUnitGroup mug = null;
		for (;actTr!=null;actTr=actTr.parent) {
			mug = actTr.GetComponent<MapUnitGroup>();
			
			if (mug!=null) {
				return mug;
			}
		}

		return mug;
	}


}
