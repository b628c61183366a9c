// Stand-in for UnityEngine's physics and cameras: axis-aligned box colliders, raycasts, trigger
// and collision messages, rigidbodies moved by gravity and forces (no real solver), and cameras
// that project between screen and world.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public class Collision
	{
		public GameObject gameObject;
	}

	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

	public class Collider : Component
	{
		static long count;
		internal readonly long id = ++count;
		public bool enabled = true;
		public bool isTrigger;

		internal bool Live { get { return enabled && !destroyed && go.activeInHierarchy; } }

		internal virtual void Bounds(out Vector3 min, out Vector3 max) { min = max = transform.position; }

		internal bool Overlaps(Collider o) {
			Vector3 a0, a1, b0, b1;
			Bounds(out a0, out a1);
			o.Bounds(out b0, out b1);
			return a0.x <= b1.x && b0.x <= a1.x && a0.y <= b1.y && b0.y <= a1.y && a0.z <= b1.z && b0.z <= a1.z;
		}
	}

	// Scaled by the transform, axis-aligned: rotation is ignored.
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override void Bounds(out Vector3 min, out Vector3 max) {
			Vector3 s = transform.lossyScale;
			Vector3 c = transform.position + Vector3.Scale(s, center);
			Vector3 h = Vector3.Scale(s, size) * 0.5f;
			h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
			min = c - h;
			max = c + h;
		}
	}

	public class Rigidbody : Component
	{
		internal const float FixedStep = 0.02f;

		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;
		public Vector3 velocity;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;

		public void AddForce(Vector3 force) {
			velocity += force * (FixedStep / mass);
		}

		// Away from the point, weaker with distance, nothing past the radius.
		public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier) {
			Vector3 d = transform.position - (position - Vector3.up * upwardsModifier);
			float dist = Vector3.Distance(transform.position, position);
			if (dist > radius) return;
			Vector3 dir = d == Vector3.zero ? Vector3.up : d.normalized;
			AddForce(dir * (force * (1f - dist / radius)));
		}
	}

	public static class Physics
	{
		/// <summary>
		/// This is readonly here. Unity's Physics.gravity can be assigned at run time.
		/// </summary>
		public static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
		static HashSet<long> triggers = new HashSet<long>();
		static HashSet<long> touches = new HashSet<long>();
		static readonly Dictionary<long, Collider[]> pairs = new Dictionary<long, Collider[]>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		// The nearest enabled collider on an active object in the mask that the ray meets within
		// the distance; a ray that starts inside a box does not hit it.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) {
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			float best = float.PositiveInfinity;
			foreach (Collider c in Colliders()) {
				if ((layerMask & (1 << c.go.layer)) == 0) continue;
				Vector3 min, max;
				c.Bounds(out min, out max);
				float t;
				if (Slab(origin, dir, min, max, out t) && t <= distance && t < best) {
					best = t;
					hitInfo.collider = c;
					hitInfo.distance = t;
					hitInfo.point = origin + dir * t;
				}
			}
			return hitInfo.collider != null;
		}

		static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tHit) {
			float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			tHit = 0;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-9f) {
					if (os[i] < mins[i] || os[i] > maxs[i]) return false;
					continue;
				}
				float a = (mins[i] - os[i]) / ds[i], b = (maxs[i] - os[i]) / ds[i];
				if (a > b) { float s = a; a = b; b = s; }
				t0 = Math.Max(t0, a);
				t1 = Math.Min(t1, b);
			}
			if (t0 > t1 || t0 < 0) return false;
			tHit = t0;
			return true;
		}

		static List<Collider> Colliders() {
			List<Collider> l = new List<Collider>();
			foreach (GameObject go in Loop.Live()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					Collider col = c as Collider;
					if (col != null && col.Live) l.Add(col);
				}
			}
			return l;
		}

		static long Key(Collider a, Collider b) {
			return a.id < b.id ? (a.id << 32) | b.id : (b.id << 32) | a.id;
		}

		static Rigidbody BodyOf(Collider c) {
			for (Transform t = c.transform; t != null; t = t.parent) {
				Rigidbody rb = t.GetComponent<Rigidbody>();
				if (rb != null) return rb;
			}
			return null;
		}

		// One frame: bodies move, then trigger and collision messages for what overlaps now.
		internal static void Step(float dt) {
			foreach (GameObject go in Loop.Live()) {
				Rigidbody rb = go.GetComponent<Rigidbody>();
				if (rb == null || rb.isKinematic || !go.activeInHierarchy) continue;
				if (rb.useGravity) rb.velocity += gravity * dt;
				rb.transform.position += rb.velocity * dt;
			}
			List<Collider> cols = Colliders();
			HashSet<long> nowTriggers = new HashSet<long>();
			HashSet<long> nowTouches = new HashSet<long>();
			List<KeyValuePair<string, Collider[]>> messages = new List<KeyValuePair<string, Collider[]>>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					Collider a = cols[i], b = cols[j];
					if (!a.Overlaps(b)) continue;
					long k = Key(a, b);
					pairs[k] = new Collider[] { a, b };
					// This stub sends trigger messages even when neither object in the pair has a
					// Rigidbody. Unity sends them only when at least one of the two has a
					// Rigidbody.
					if (a.isTrigger || b.isTrigger) {
						nowTriggers.Add(k);
						messages.Add(new KeyValuePair<string, Collider[]>(triggers.Contains(k) ? "OnTriggerStay" : "OnTriggerEnter", pairs[k]));
					} else {
						Rigidbody ra = BodyOf(a), rb = BodyOf(b);
						bool moving = (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
						// For solid pairs, only OnCollisionEnter is ever sent, and the bodies are
						// not pushed apart. Unity also sends OnCollisionStay and OnCollisionExit,
						// and its solver keeps bodies from passing through each other.
						if (moving && ra != rb) {
							nowTouches.Add(k);
							if (!touches.Contains(k)) messages.Add(new KeyValuePair<string, Collider[]>("OnCollisionEnter", pairs[k]));
						}
					}
				}
			}
			foreach (long k in triggers) {
				Collider[] p = pairs[k];
				if (!nowTriggers.Contains(k) && !p[0].destroyed && !p[1].destroyed) {
					messages.Add(new KeyValuePair<string, Collider[]>("OnTriggerExit", p));
				}
			}
			triggers = nowTriggers;
			touches = nowTouches;
			foreach (KeyValuePair<string, Collider[]> m in messages) {
				Collider a = m.Value[0], b = m.Value[1];
				if (m.Key == "OnCollisionEnter") {
					Loop.Send(a.go, m.Key, new Collision { gameObject = b.go });
					Loop.Send(b.go, m.Key, new Collision { gameObject = a.go });
				} else {
					Loop.Send(a.go, m.Key, b);
					Loop.Send(b.go, m.Key, a);
				}
			}
			List<long> stale = new List<long>();
			foreach (long k in pairs.Keys) if (!triggers.Contains(k) && !touches.Contains(k)) stale.Add(k);
			foreach (long k in stale) pairs.Remove(k);
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;

		public static Camera mainCamera {
			get {
				foreach (GameObject go in Loop.Live()) {
					if (go.tag == "MainCamera" && go.activeInHierarchy) {
						Camera c = go.GetComponent<Camera>();
						if (c != null && c.enabled) return c;
					}
				}
				return null;
			}
		}

		float Aspect { get { return (float)Screen.width / Screen.height; } }
		float Tan { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		// Camera-space point at depth z (in front) for a screen point.
		Vector3 Local(Vector3 screen, float z) {
			float nx = 2f * screen.x / Screen.width - 1f, ny = 2f * screen.y / Screen.height - 1f;
			if (orthographic) return new Vector3(nx * orthographicSize * Aspect, ny * orthographicSize, z);
			return new Vector3(nx * Tan * Aspect * z, ny * Tan * z, z);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 near = transform.position + transform.rotation * Local(position, orthographic ? 0f : 1f);
			// In this stub, a perspective ray starts at the camera's position. Unity's
			// ScreenPointToRay starts the ray on the camera's near clip plane.
			return orthographic ? new Ray(near, transform.forward) : new Ray(transform.position, near - transform.position);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return transform.position + transform.rotation * Local(position, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float nx, ny;
			if (orthographic) {
				nx = l.x / (orthographicSize * Aspect);
				ny = l.y / orthographicSize;
			} else {
				nx = l.x / (Tan * Aspect * l.z);
				ny = l.y / (Tan * l.z);
			}
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, l.z);
		}
	}
}
