// Stand-in for Unity's player loop: the frame (Start, physics, Update, coroutines, invokes,
// destroys, level loads), Instantiate, messages by name, Time and Debug. EngineHost is the small
// handle a host program drives it with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>The host's handle on the engine stand-in.</summary>
	public static class EngineHost
	{
		/// <summary>Builds scene i when Application.LoadLevel(i) takes effect.</summary>
		public static Action<int> SceneBuilder;
		/// <summary>Where Debug.Log lines go; the console by default.</summary>
		public static Action<string> Log = Console.WriteLine;
		public static bool QuitRequested { get; internal set; }
		public static readonly List<string> OpenedUrls = new List<string>();

		/// <summary>Runs one frame of the given length (in real seconds).</summary>
		public static void Frame(float seconds) { Loop.Frame(seconds); }

		/// <summary>Web requests under way; real time has to pass for them.</summary>
		public static int RequestsInFlight { get { return WWW.inFlight; } }

		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

		/// <summary>Sets the file PlayerPrefs lives in and reads it.</summary>
		public static void SetPrefsFile(string path) { PlayerPrefs.Open(path); }

		public static void Seed(int seed) { Random.Seed(seed); }

		/// <summary>Mouse state for the coming frames.</summary>
		public static void SetMouse(Vector2 position, bool leftButtonDown) {
			Input.mousePosition = new Vector3(position.x, position.y, 0);
			Input.mouseNow = leftButtonDown;
		}

		public static void SetKey(KeyCode key, bool down) {
			if (down) Input.keysNow.Add(key); else Input.keysNow.Remove(key);
		}

		/// <summary>Ends the program's run: every object goes, time and input start over.</summary>
		public static void Reset() { Loop.Reset(); }

		/// <summary>Every live root object, in creation order.</summary>
		public static List<GameObject> Roots() {
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in Loop.Live()) if (go.tr.parentT == null) roots.Add(go);
			return roots;
		}

		/// <summary>Delivers a message by name to every behaviour on the object.</summary>
		public static void Send(GameObject go, string method, object arg) { Loop.Send(go, method, arg); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale = 1f;
	}

	public static class Debug
	{
		public static void Log(object message) {
			if (EngineHost.Log != null) EngineHost.Log(message == null ? "Null" : message.ToString());
		}
	}

	internal static class Loop
	{
		static List<GameObject> live = new List<GameObject>();
		static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
		static List<Coroutine> routines = new List<Coroutine>();
		static List<Invoke> invokes = new List<Invoke>();
		static List<KeyValuePair<float, Object>> doomed = new List<KeyValuePair<float, Object>>();
		static int frame;
		internal static int levelToLoad = -1;

		class Invoke
		{
			public MonoBehaviour owner;
			public string method;
			public float next, rate;
		}

		internal static void Register(GameObject go) { live.Add(go); }

		internal static List<GameObject> Live() {
			List<GameObject> l = new List<GameObject>(live.Count);
			foreach (GameObject go in live) if (!go.destroyed) l.Add(go);
			return l;
		}

		internal static void Reset() {
			foreach (GameObject go in Live()) if (go.tr.parentT == null) DestroyNow(go);
			live.Clear();
			kept.Clear();
			routines.Clear();
			invokes.Clear();
			doomed.Clear();
			levelToLoad = -1;
			Time.time = 0;
			Time.deltaTime = 0;
			Time.timeScale = 1;
			Input.Clear();
			EngineHost.QuitRequested = false;
			EngineHost.OpenedUrls.Clear();
			PlayerPrefs.Reload();
		}

		// Awake for every behaviour in the tree that is now active and has not woken yet,
		// parents before children.
		internal static void Wake(GameObject go) {
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.awoken && !mb.destroyed && go.activeInHierarchy) {
					mb.awoken = true;
					Call(mb, "Awake");
				}
			}
			foreach (Transform child in go.tr.children.ToArray()) Wake(child.go);
		}

		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static MethodInfo Find(Type t, string name) {
			string key = t.FullName + ":" + name;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m)) {
				for (Type s = t; s != null && m == null; s = s.BaseType) {
					foreach (MethodInfo mi in s.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
					}
				}
				methods[key] = m;
			}
			return m;
		}

		internal static void Call(MonoBehaviour mb, string name) { Call(mb, name, null); }

		internal static void Call(MonoBehaviour mb, string name, object arg) {
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return;
			object r;
			try {
				r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { arg });
			} catch (TargetInvocationException e) {
				// As in Unity, a script's exception is logged and the frame goes on.
				Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " (" + mb.GetType().Name + "." + name + ")\n" + e.InnerException.StackTrace);
				return;
			}
			IEnumerator routine = r as IEnumerator;
			if (routine != null) StartRoutine(mb, routine);
		}

		internal static void Send(GameObject go, string name, object arg) {
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed) Call(mb, name, arg);
			}
		}

		internal static void Frame(float seconds) {
			frame++;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.BeginFrame();

			// Start, before the first Update, also for what the Starts create.
			bool any = true;
			while (any) {
				any = false;
				foreach (MonoBehaviour mb in Behaviours()) {
					if (!mb.started && mb.awoken && mb.enabled) {
						mb.started = true;
						any = true;
						Call(mb, "Start");
					}
				}
			}
			// Physics steps once a frame by the scaled frame time, whereas Unity steps it at its
			// fixed timestep, so a long frame gets several steps there and a short one may get
			// none.
			Physics.Step(Time.deltaTime);
			// Update is the only per-frame message; unlike Unity, this loop never sends
			// FixedUpdate, LateUpdate or OnGUI.
			foreach (MonoBehaviour mb in Behaviours()) {
				if (mb.started && mb.enabled && !mb.destroyed && mb.go.activeInHierarchy) Call(mb, "Update");
			}
			RunRoutines();
			RunInvokes();
			RunDestroys();
			Input.EndFrame();
			if (levelToLoad >= 0) {
				int level = levelToLoad;
				levelToLoad = -1;
				foreach (GameObject go in Live()) {
					if (go.tr.parentT == null && !kept.Contains(go)) DestroyNow(go);
				}
				if (EngineHost.SceneBuilder != null) EngineHost.SceneBuilder(level);
			}
		}

		static List<MonoBehaviour> Behaviours() {
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject go in Live()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed) l.Add(mb);
				}
			}
			return l;
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine co = new Coroutine(owner, routine);
			Step(co);
			if (!co.done) routines.Add(co);
			return co;
		}

		internal static void StopRoutines(MonoBehaviour owner, string name) {
			foreach (Coroutine co in routines) {
				if (co.owner == owner && co.name == name) co.done = true;
			}
		}

		// Runs the routine up to its next yield and notes what it waits for.
		static void Step(Coroutine co) {
			co.frame = frame;
			co.waitFor = null;
			while (co.stack.Count > 0) {
				IEnumerator e = co.stack.Peek();
				bool more;
				try {
					more = e.MoveNext();
				} catch (Exception ex) {
					Debug.Log(ex.GetType().Name + ": " + ex.Message + " (coroutine of " + co.owner.GetType().Name + ")\n" + ex.StackTrace);
					co.stack.Clear();
					break;
				}
				if (!more) {
					co.stack.Pop();
					continue;
				}
				object cur = e.Current;
				IEnumerator nested = cur as IEnumerator;
				if (nested != null) {
					co.stack.Push(nested);
					continue;
				}
				co.waitFor = cur;
				WaitForSeconds w = cur as WaitForSeconds;
				if (w != null) co.resumeAt = Time.time + w.seconds;
				return;
			}
			co.done = true;
		}

		static void RunRoutines() {
			foreach (Coroutine co in routines.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) {
					co.done = true;
					continue;
				}
				if (co.frame == frame) continue;
				if (co.waitFor is WaitForSeconds && Time.time < co.resumeAt) continue;
				if (co.waitFor is WWW && !((WWW)co.waitFor).isDone) continue;
				if (co.waitFor is Coroutine && !((Coroutine)co.waitFor).done) continue;
				Step(co);
			}
			routines.RemoveAll(c => c.done);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) {
			invokes.Add(new Invoke { owner = owner, method = method, next = Time.time + time, rate = rate });
		}

		internal static void CancelInvokes(MonoBehaviour owner) {
			invokes.RemoveAll(i => ReferenceEquals(i.owner, owner));
		}

		static void RunInvokes() {
			foreach (Invoke i in invokes.ToArray()) {
				if (i.owner.destroyed) {
					invokes.Remove(i);
					continue;
				}
				if (Time.time >= i.next && i.owner.go.activeInHierarchy) {
					i.next += i.rate;
					Call(i.owner, i.method);
				}
			}
		}

		internal static void Destroy(Object obj, float t) {
			if (ReferenceEquals(obj, null)) return;
			doomed.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
		}

		static void RunDestroys() {
			foreach (KeyValuePair<float, Object> d in doomed.ToArray()) {
				if (d.Key <= Time.time) {
					doomed.Remove(d);
					DestroyNow(d.Value);
				}
			}
		}

		internal static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in go.tr.children.ToArray()) DestroyNow(child.go);
				if (go.tr.parentT != null) go.tr.parentT.children.Remove(go.tr);
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
				live.Remove(go);
				kept.Remove(go);
			} else {
				Component c = (Component)obj;
				// A Transform is silently left alone here; Unity also refuses to destroy a
				// Transform, but it logs an error saying so.
				if (c is Transform) return;
				c.destroyed = true;
				c.go.components.Remove(c);
			}
		}

		internal static void Keep(Object obj) {
			GameObject go = obj as GameObject ?? ((Component)obj).go;
			while (go.tr.parentT != null) go = go.tr.parentT.go;
			kept.Add(go);
		}

		// Instantiate: a new component per component (field initialisers run), public fields
		// copied, references into the copied tree pointing at the copies; the copy has no parent
		// and wakes.
		internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation) {
			GameObject src = original as GameObject ?? ((Component)original).go;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(src, map);
			copy.objName += "(Clone)";
			foreach (KeyValuePair<Object, Object> p in map) {
				if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map);
			}
			copy.tr.localScale = src.tr.localScale;
			copy.tr.position = place ? position : src.tr.position;
			copy.tr.rotation = place ? rotation : src.tr.rotation;
			Wake(copy);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(src.objName);
			g.tag = src.tag;
			g.layer = src.layer;
			g.activeSelf = src.activeSelf;
			g.tr.localPosition = src.tr.localPosition;
			g.tr.localRotation = src.tr.localRotation;
			g.tr.localScale = src.tr.localScale;
			map[src] = g;
			map[src.tr] = g.tr;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in src.tr.children) {
				GameObject cc = CloneTree(child.go, map);
				cc.tr.parentT = g.tr;
				g.tr.children.Add(cc.tr);
			}
			return g;
		}

		static readonly object Skip = new object();

		static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			// Only public fields are copied; Unity's Instantiate also copies private fields marked
			// SerializeField, which here keep the values their initialisers give.
			foreach (FieldInfo f in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (f.IsInitOnly || f.IsNotSerialized) continue;
				object v = CopyValue(f.GetValue(from), map);
				if (v != Skip) f.SetValue(to, v);
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map) {
			if (v == null) return null;
			Object uo = v as Object;
			if (!ReferenceEquals(uo, null)) {
				Object c;
				return map.TryGetValue(uo, out c) ? c : uo;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			Array a = v as Array;
			if (a != null) {
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					object e = CopyValue(a.GetValue(i), map);
					if (e != Skip) n.SetValue(e, i);
				}
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) {
					object ce = CopyValue(e, map);
					if (ce != Skip) n.Add(ce);
				}
				return n;
			}
			if (t.IsSerializable && !(v is Delegate)) {
				object n = Activator.CreateInstance(t, true);
				CopyFields(v, n, map);
				return n;
			}
			return Skip;
		}
	}
}
