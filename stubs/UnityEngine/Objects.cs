// Stand-in for UnityEngine's object model: Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour. Objects wake, start, update, clone and die the way Unity does it; the frame loop
// that drives them is in Loop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		internal string objName = string.Empty;

		public virtual string name { get { return objName; } set { objName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name; }

		public static Object Instantiate(Object original) {
			return Loop.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Loop.Clone(original, true, position, rotation);
		}

		public static void Destroy(Object obj) { Loop.Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { Loop.Destroy(obj, t); }
		public static void DontDestroyOnLoad(Object obj) { Loop.Keep(obj); }

		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in Loop.Live()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c)) found.Add(c);
				}
			}
			Array arr = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly Transform tr;
		internal bool activeSelf = true;

		/// <summary>
		/// Any string is accepted here. Unity throws when code sets a tag that is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) {
			objName = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			Loop.Register(this);
		}

		public Transform transform { get { return tr; } }

		public bool active { get { return activeSelf; } set { SetActive(value); } }

		public bool activeInHierarchy {
			get { return activeSelf && !destroyed && (tr.parentT == null || tr.parentT.go.activeInHierarchy); }
		}

		/// <summary>
		/// Deactivating an object sends nothing in this stub. Unity calls OnDisable on the object's
		/// behaviours when it is deactivated.
		/// </summary>
		public void SetActive(bool value) {
			if (activeSelf == value) return;
			activeSelf = value;
			if (value) Loop.Wake(this);
		}

		public T GetComponent<T>() where T : class { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : class {
			List<T> found = new List<T>();
			tr.Collect(found);
			return found.ToArray();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (activeInHierarchy) Loop.Wake(this);
			return c;
		}

		/// <summary>
		/// This matches the whole name only. Unity's GameObject.Find also accepts a path such as a
		/// parent's name, then '/', then a child's name.
		/// </summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in Loop.Live()) {
				if (go.objName == name && go.activeInHierarchy) return go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.tr; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }

		public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() where T : class { return go.GetComponentsInChildren<T>(); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }

		public Vector3 lossyScale {
			get { return parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl); }
		}

		public Vector3 position {
			get { return parentT == null ? localPos : parentT.position + parentT.rotation * Vector3.Scale(parentT.lossyScale, localPos); }
			set {
				if (parentT == null) {
					localPos = value;
				} else {
					Vector3 l = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
					Vector3 s = parentT.lossyScale;
					localPos = new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
				}
			}
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public Quaternion rotation {
			get { return parentT == null ? localRot : parentT.rotation * localRot; }
			set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		// Setting the parent keeps the world pose.
		public Transform parent {
			get { return parentT; }
			set {
				if (ReferenceEquals(parentT, value)) return;
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				if (parentT != null) parentT.children.Remove(this);
				parentT = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScl = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
				if (go.activeInHierarchy) Loop.Wake(go);
			}
		}

		public int childCount { get { return children.Count; } }

		/// <summary>
		/// Only the names of direct children are compared. Unity's FindChild also accepts a
		/// '/'-separated path into deeper children.
		/// </summary>
		public Transform FindChild(string childName) {
			foreach (Transform t in children) {
				if (t.go.objName == childName) return t;
			}
			return null;
		}

		public void LookAt(Transform target) { LookAt(target.position); }

		public void LookAt(Vector3 worldPosition) {
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		internal void Collect<T>(List<T> found) where T : class {
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components) {
				T t = c as T;
				if (t != null && !c.destroyed) found.Add(t);
			}
			foreach (Transform child in children.ToArray()) child.Collect(found);
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// This is a plain field in this stub, so changing it calls no OnEnable or OnDisable, as
		/// setting Unity's Behaviour.enabled does.
		/// </summary>
		public bool enabled = true;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal float resumeAt;
		internal int frame;
		internal bool done;
		internal string name;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			stack.Push(routine);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Loop.StartRoutine(this, routine); }

		// Started by name, so that StopCoroutine can stop it by that name.
		public Coroutine StartCoroutine(string methodName, object value) {
			Coroutine co = StartCoroutine((IEnumerator)Loop.Find(GetType(), methodName).Invoke(this, new[] { value }));
			co.name = methodName;
			return co;
		}

		public void StopCoroutine(string methodName) { Loop.StopRoutines(this, methodName); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Loop.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke() { Loop.CancelInvokes(this); }
	}
}
