// Stand-in for the game engine (not the engine): the host's handle and the frame loop. The host registers
// scenes as functions that build their objects, loads one, sets input, queues GUI clicks, steps frames and reads
// the screen text. Also the registry of live objects, component life messages, SendMessage, coroutines, Invoke,
// Instantiate's copy with the serializer's defaults, deferred Destroy and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.AI;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly object NoArg = new object();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		static readonly List<string> loadedScenes = new List<string>();
		static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
		static List<Component> building;
		static bool resetLevelTime;
		static Dictionary<FieldInfo, object> staticSnapshot;

		class InvokeEntry { public MonoBehaviour owner; public string method; public float time; public float rate; }
		class PendingLoad { public string name; public bool additive; public AsyncOperation op; }

		internal static string CurrentSceneName = "";
		public static string ActiveScene { get { return CurrentSceneName; } }
		public static readonly List<string> Log = new List<string>();
		public static bool QuitRequested;

		// ---- the host's handle ----

		public static void RegisterScene(string name, Action build) { if (!scenes.ContainsKey(name)) sceneOrder.Add(name); scenes[name] = build; }
		public static bool HasScene(string name) { return name != null && scenes.ContainsKey(name); }
		internal static int SceneIndex(string name) { return sceneOrder.IndexOf(name); }

		/// Loads a registered scene at once (single mode), as the first scene of a run.
		public static void LoadScene(string name) { DoLoad(name, false); }

		/// Builds objects in code into the active scene; their Awake and OnEnable run after the builder returns.
		public static void Build(Action build)
		{
			List<Component> outer = building;
			building = new List<Component>();
			try { build(); }
			finally
			{
				List<Component> made = building;
				building = outer;
				if (outer != null) outer.AddRange(made);
				else foreach (Component c in made) if (!c.destroyed && c.gameObject.activeInHierarchy && !c.gameObject.IsPrefab) Wake(c);
			}
		}

		/// An asset: a GameObject that gets no messages and is found by no search; Instantiate makes live copies.
		public static GameObject Prefab(string name)
		{
			GameObject go = new GameObject(name);
			go.prefab = true;
			return go;
		}

		public static void SetKey(string key, bool down) { Input.SetKey(key, down); }
		public static void SetButton(string button, bool down) { Input.SetButton(button, down); }
		public static void SetAxis(string axis, float value) { Input.SetAxis(axis, value); }
		public static void SetMouse(Vector3 position) { Input.SetMousePosition(position); }
		public static void SetMouseButton(int button, bool down) { Input.SetMouseButton(button, down); }
		public static void Click(string text) { GUI.QueueClick(text); }
		public static string ScreenText { get { return GUI.LastScreenText; } }

		public static void Run(float seconds) { Run(seconds, 0.02f); }
		public static void Run(float seconds, float dt) { int n = Mathf.CeilToInt(seconds / dt - 1e-4f); for (int i = 0; i < n; i++) Step(dt); }

		/// One frame: time, fixed steps, Start, Update, coroutines and Invoke, agents and clocks, LateUpdate, OnGUI,
		/// deferred destroys, pending scene loads.
		public static void Step() { Step(0.02f); }
		public static void Step(float dt)
		{
			Time.Advance(dt);
			if (resetLevelTime) { Time.levelLoadTime = Time.time; resetLevelTime = false; }
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f && Time.timeScale > 0f)
			{
				Time.BeginFixed();
				CallAll("FixedUpdate");
				Physics.FixedStep();
				Time.EndFixed();
			}
			RunStarts();
			CallAll("Update");
			RunCoroutines();
			RunInvokes();
			NavMeshAgent.StepAll(Time.deltaTime);
			Animation.StepAll(Time.deltaTime);
			AudioSource.StepAll(Time.deltaTime);
			CallAll("LateUpdate");
			Renderer.UpdateVisibility();
			GUI.BeginFrame();
			CallAll("OnGUI");
			GUI.EndFrame();
			RunDestroys();
			RunLoads();
			Input.EndFrame();
		}

		/// Forgets every object, scene, input, screen text and the game's static fields, for a fresh run.
		public static void Reset()
		{
			foreach (GameObject go in objects) go.destroyed = true;
			objects.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); scenes.Clear(); sceneOrder.Clear();
			loadedScenes.Clear(); pendingLoads.Clear(); building = null; CurrentSceneName = ""; Log.Clear(); QuitRequested = false;
			Time.Reset(); Input.Reset(); GUI.Reset(); Screen.Reset(); Physics.Reset(); PlayerPrefs.Reset(); Random.Reset(0);
			Shader.Reset(); RenderSettings.Reset(); QualitySettings.Reset(); AudioListener.Reset(); Lean.LeanLocalization.Reset();
			Application.Reset(); ChartboostSDK.Chartboost.interstitialRequests = 0;
			ResetGameStatics();
		}

		static void ResetGameStatics()
		{
			if (staticSnapshot == null)
			{
				// The game's assembly is loaded by name: a host may reset before it has touched any game type.
				staticSnapshot = new Dictionary<FieldInfo, object>();
				foreach (Type t in Assembly.Load("Assembly-CSharp").GetTypes())
				{
					if (t.IsGenericTypeDefinition) continue;
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral && !f.IsInitOnly) staticSnapshot[f] = CopyCollection(f.GetValue(null));
				}
				return;
			}
			foreach (KeyValuePair<FieldInfo, object> e in staticSnapshot) e.Key.SetValue(null, CopyCollection(e.Value));
		}
		static object CopyCollection(object v)
		{
			if (v is Array) return ((Array)v).Clone();
			if (v is IList && v.GetType().IsGenericType) { IList l = (IList)Activator.CreateInstance(v.GetType()); foreach (object o in (IList)v) l.Add(o); return l; }
			return v;
		}

		// ---- registry ----

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in objects.ToArray()) if (!go.destroyed && !go.IsPrefab && go.activeInHierarchy) yield return go;
		}
		internal static IEnumerable<Component> LiveComponents(Type type)
		{
			foreach (GameObject go in LiveObjects())
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
		}
		internal static IEnumerable<T> Live<T>() where T : Component
		{
			foreach (Component c in LiveComponents(typeof(T))) yield return (T)c;
		}
		internal static T[] Typed<T>(Type type, List<Component> found)
		{
			Array a = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
			return a as T[] ?? found.Cast<T>().ToArray();
		}

		// ---- life messages ----

		internal static Component CreateComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) ApplyDefaults(c, 0);
			return c;
		}

		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.IsPrefab) return;
			if (building != null) { building.Add(c); return; }
			if (c.gameObject.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			if (c.destroyed) return;
			// Loaded objects hold what the serializer makes: no null arrays, strings or data classes.
			if (!c.awoken) { c.awoken = true; if (c is MonoBehaviour) ApplyDefaults(c, 0); Call(c, "Awake"); }
			Behaviour b = c as Behaviour;
			if (b != null && b.enabledField && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		// Called after activeSelf or the parent changed: Awake/OnEnable or OnDisable down the hierarchy.
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			if (go.IsPrefab || building != null) return;
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			List<GameObject> all = new List<GameObject>();
			Gather(go, all);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components.ToArray())
				{
					if (now) Wake(c);
					else if (c.awoken && c is Behaviour && ((Behaviour)c).enabledField) Call(c, "OnDisable");
					if (!now && c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
				}
			}
		}
		static void Gather(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform t in go.transform.children.ToArray()) if (t.gameObject.activeField) Gather(t.gameObject, all);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 4; pass++)
			{
				bool any = false;
				foreach (GameObject go in LiveObjects())
					foreach (Component c in go.components.ToArray())
					{
						MonoBehaviour m = c as MonoBehaviour;
						if (m == null || m.started || !m.awoken || !m.enabledField || m.destroyed || !go.activeInHierarchy) continue;
						m.started = true; any = true;
						Call(m, "Start");
					}
				if (!any) break;
			}
		}

		static void CallAll(string method)
		{
			foreach (GameObject go in LiveObjects())
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour m = c as MonoBehaviour;
					if (m != null && m.started && m.enabledField && !m.destroyed && go.activeInHierarchy && !go.destroyed) Call(m, method);
				}
		}

		// ---- messages ----

		static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] found;
			if (methodCache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
						list.Add(m);
			return methodCache[key] = list.ToArray();
		}

		/// Calls a message method by name (any access); an IEnumerator it returns starts as a coroutine.
		internal static bool Call(Component c, string method) { return Call(c, method, NoArg); }
		internal static bool Call(Component c, string method, object arg)
		{
			if (!(c is MonoBehaviour)) return false;
			MethodInfo[] ms = Methods(c.GetType(), method);
			if (ms.Length == 0) return false;
			MethodInfo m = Pick(ms, arg);
			if (m == null)
			{
				Debug.LogError("Failed to call function " + method + " of class " + c.GetType().Name + ": wrong number or type of arguments");
				return true;
			}
			object result = Invoke(m, c, arg);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !c.destroyed) StartCoroutine((MonoBehaviour)c, routine);
			return true;
		}
		static MethodInfo Pick(MethodInfo[] ms, object arg)
		{
			if (arg != NoArg)
				foreach (MethodInfo m in ms)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg) || Convertible(arg, ps[0].ParameterType))) return m;
				}
			foreach (MethodInfo m in ms) if (m.GetParameters().Length == 0) return m;
			return null;
		}
		static bool Convertible(object arg, Type t) { return arg is IConvertible && (t.IsPrimitive || t.IsEnum); }
		static object Invoke(MethodInfo m, object target, object arg)
		{
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type pt = m.GetParameters()[0].ParameterType;
				object a = arg == NoArg ? null : arg;
				if (a != null && !pt.IsInstanceOfType(a)) a = pt.IsEnum ? Enum.ToObject(pt, a) : Convert.ChangeType(a, pt);
				args = new object[] { a };
			}
			// As in the engine, an exception in a script is logged and the frame goes on.
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		// For MonoBehaviour.StartCoroutine(string) and Invoke: the named method's result.
		internal static object Invoke(MonoBehaviour target, string method, object arg)
		{
			MethodInfo[] ms = Methods(target.GetType(), method);
			MethodInfo m = ms.Length == 0 ? null : Pick(ms, arg);
			if (m == null) { Debug.LogError("Method " + method + " not found on " + target.GetType().Name); return null; }
			return Invoke(m, target, arg);
		}

		// direction: 0 this object, 1 with its children, -1 with its parents.
		internal static void Send(GameObject go, string method, object arg, SendMessageOptions options, int direction)
		{
			if (go.destroyed) return;
			List<GameObject> targets = new List<GameObject>();
			if (direction >= 0) { if (go.activeInHierarchy || go.IsPrefab) Descend(go, targets, direction > 0); }
			else for (Transform t = go.transform; t != null; t = t.parent) targets.Add(t.gameObject);
			bool received = false;
			foreach (GameObject g in targets)
				foreach (Component c in g.components.ToArray())
					if (!c.destroyed && !g.destroyed && Call(c, method, arg)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		static void Descend(GameObject go, List<GameObject> targets, bool children)
		{
			targets.Add(go);
			if (children) foreach (Transform t in go.transform.children.ToArray()) if (t.gameObject.activeSelf) Descend(t.gameObject, targets, true);
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.gameObject.activeInHierarchy && !owner.gameObject.IsPrefab)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			c.waitingOn = null;
			// A routine that never waits would hang the frame, as in the engine: report it instead of hanging the host.
			for (int steps = 0; c.stack.Count > 0; steps++)
			{
				if (steps > 10000) { Debug.LogException(new InvalidOperationException("A coroutine of " + c.owner.GetType().Name + " ran without waiting")); c.stack.Clear(); break; }
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; break; }
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.stack.Clear(); break; }
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				if (y is Coroutine && ((Coroutine)y).done) continue;
				c.waitingOn = y;
				c.resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
			c.done = true;
			coroutines.Remove(c);
		}

		static bool Ready(Coroutine c)
		{
			object w = c.waitingOn;
			if (w is WaitForSeconds) return Time.time >= c.resumeAt - 1e-5f;
			if (w is Coroutine) return ((Coroutine)w).done;
			// Any other yielded value, null included, resumes on the next frame. Unity instead
			// resumes WaitForEndOfFrame at the end of the same frame, and holds a yielded
			// AsyncOperation until it is done.
			return Time.frameCount >= c.resumeFrame;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
				if (Ready(c)) Advance(c);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner == (object)owner) { c.done = true; coroutines.Remove(c); }
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour owner) { invokes.RemoveAll(i => i.owner == (object)owner); }

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.owner.destroyed) { invokes.Remove(e); continue; }
				if (!invokes.Contains(e) || Time.time < e.time - 1e-5f || !e.owner.gameObject.activeInHierarchy) continue;
				if (e.rate > 0f) e.time += e.rate; else invokes.Remove(e);
				Call(e.owner, e.method);
			}
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> e in destroyQueue.ToArray())
			{
				if (e.Value > Time.time + 1e-5f) continue;
				destroyQueue.Remove(e);
				if (!e.Key.destroyed) DestroyNow(e.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			// Destroying a Transform here destroys its whole GameObject along with its children.
			// Unity refuses to destroy a Transform and logs an error instead.
			if (comp is Transform) go = comp.gameObject;
			if (go != null)
			{
				bool active = go.activeInHierarchy && !go.IsPrefab;
				foreach (Transform t in go.transform.children.ToArray()) DestroyNow(t.gameObject);
				foreach (Component c in go.components.ToArray()) EndComponent(c, active);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (comp != null)
			{
				EndComponent(comp, comp.gameObject.activeInHierarchy && !comp.gameObject.IsPrefab);
				comp.gameObject.components.Remove(comp);
			}
			else obj.destroyed = true;
		}
		static void EndComponent(Component c, bool active)
		{
			if (c.destroyed) return;
			if (active && c.awoken && c is Behaviour && ((Behaviour)c).enabledField) Call(c, "OnDisable");
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
			MonoBehaviour m = c as MonoBehaviour;
			if (m != null) { StopCoroutines(m); CancelInvoke(m); }
		}

		// ---- scenes ----

		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			if (!HasScene(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); op.isDoneField = true; return op; }
			pendingLoads.Add(new PendingLoad { name = name, additive = additive, op = op });
			return op;
		}

		static void RunLoads()
		{
			foreach (PendingLoad p in pendingLoads.ToArray())
			{
				pendingLoads.Remove(p);
				DoLoad(p.name, p.additive);
				p.op.isDoneField = true;
				p.op.progressField = 1f;
			}
		}

		static void DoLoad(string name, bool additive)
		{
			if (!HasScene(name)) { Debug.LogError("Scene '" + name + "' is not registered"); return; }
			if (!additive)
			{
				foreach (GameObject go in objects.ToArray())
					if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad && !go.IsPrefab) DestroyNow(go);
				foreach (KeyValuePair<Object, float> e in destroyQueue.ToArray()) if (e.Key.destroyed) destroyQueue.Remove(e);
				loadedScenes.Clear();
				pendingLoads.RemoveAll(p => p.additive);
				resetLevelTime = true;
				Time.levelLoadTime = Time.time;
			}
			string outer = CurrentSceneName;
			CurrentSceneName = name;
			loadedScenes.Add(name);
			try { Build(scenes[name]); }
			finally { if (additive) CurrentSceneName = outer; }
			if (!additive)
				foreach (Component c in LiveComponents(typeof(MonoBehaviour)).ToArray()) Call(c, "OnLevelWasLoaded", SceneIndex(name));
		}

		internal static AsyncOperation Unload(string name)
		{
			// The operation comes back already done, and the scene's root objects are destroyed
			// within this call. Unity's asynchronous unload finishes over later frames.
			AsyncOperation op = new AsyncOperation { isDoneField = true, progressField = 1f };
			if (string.IsNullOrEmpty(name) || !loadedScenes.Contains(name)) return op;
			loadedScenes.Remove(name);
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && go.sceneName == name && !go.keepOnLoad) DestroyNow(go);
			return op;
		}

		// ---- Instantiate: a deep copy of the hierarchy with references inside it remapped ----

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).gameObject : null;
			// Anything that is neither a GameObject nor a Component is copied member by member, so
			// its reference fields, arrays and lists included, stay shared with the original.
			// Unity builds such a copy from the object's serialized data.
			if (srcGo == null) { Object copy = (Object)CopyPlain(original); copy.name = original.name + "(Clone)"; return copy; }
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<Component> outer = building;
			building = new List<Component>();
			GameObject root = CloneObject(srcGo, map, null);
			foreach (KeyValuePair<object, object> e in map.ToArray())
				if (e.Key is Component) CopyFields((Component)e.Key, (Component)e.Value, map);
			root.name = srcGo.name + "(Clone)";
			if (position.HasValue) root.transform.position = position.Value;
			else root.transform.localPosition = srcGo.transform.localPosition;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			else root.transform.localRotation = srcGo.transform.localRotation;
			List<Component> made = building;
			building = outer;
			if (outer != null) outer.AddRange(made);
			else foreach (Component c in made) if (c.gameObject.activeInHierarchy) Wake(c);
			return (Object)map[original];
		}

		static GameObject CloneObject(GameObject src, Dictionary<object, object> map, Transform parent)
		{
			GameObject go = new GameObject(src.name);
			go.tag = src.tag; go.layer = src.layer; go.activeField = src.activeField;
			map[src] = go;
			map[src.transform] = go.transform;
			if (parent != null) { go.transform.SetParent(parent, false); }
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObjectField = go;
				go.components.Add(n);
				map[c] = n;
				building.Add(n);
			}
			foreach (Transform child in src.transform.children) CloneObject(child.gameObject, map, go.transform);
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Transform) return;
			bool script = src is MonoBehaviour;
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.Name == "gameObjectField" || f.Name == "awoken" || f.Name == "started" || f.IsInitOnly) continue;
					if (script && !Serialized(f) && t != typeof(Behaviour)) continue;
					f.SetValue(dst, script || t == typeof(Behaviour) ? DeepCopy(f.GetValue(src), map, 0) : ShallowCopy(f.GetValue(src), map));
				}
			if (script) ApplyDefaults(dst, 0); else dst.AfterClone();
		}

		static object ShallowCopy(object v, Dictionary<object, object> map)
		{
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) if (a.GetValue(i) is Object && map.TryGetValue(a.GetValue(i), out mapped)) a.SetValue(mapped, i);
				return a;
			}
			return CopyCollection(v);
		}

		static object DeepCopy(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string || depth > 8) return v;
			if (v is Array)
			{
				Array src = (Array)v;
				Array a = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) a.SetValue(DeepCopy(src.GetValue(i), map, depth + 1), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) l.Add(DeepCopy(o, map, depth + 1));
				return l;
			}
			if (!SerializableClass(t)) return v;
			object copy = New(t);
			foreach (FieldInfo f in SerializedFields(t)) f.SetValue(copy, DeepCopy(f.GetValue(v), map, depth + 1));
			return copy;
		}

		static object CopyPlain(object v)
		{
			MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
			return clone.Invoke(v, null);
		}

		// ---- the serializer's defaults ----

		static bool Serialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) yield return f;
		}
		static bool SerializableClass(Type t)
		{
			string asm = t.Assembly.GetName().Name;
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.Assembly != typeof(object).Assembly && !asm.StartsWith("System") && !asm.StartsWith("Microsoft");
		}
		static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static void ApplyDefaults(object obj, int depth)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in SerializedFields(obj.GetType()))
			{
				Type ft = f.FieldType;
				object v = f.GetValue(obj);
				if (v == null)
				{
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (SerializableClass(ft)) v = New(ft);
					else continue;
					f.SetValue(obj, v);
				}
				if (SerializableClass(ft)) ApplyDefaults(v, depth + 1);
				else if (ft.IsArray && SerializableClass(ft.GetElementType()))
				{
					Array a = (Array)v;
					for (int i = 0; i < a.Length; i++)
					{
						if (a.GetValue(i) == null) a.SetValue(New(ft.GetElementType()), i);
						ApplyDefaults(a.GetValue(i), depth + 1);
					}
				}
			}
		}

		internal static void Quit()
		{
			// The frame loop keeps running after this, so the host must read QuitRequested and
			// stop stepping. A built Unity player would close instead.
			QuitRequested = true;
			foreach (Component c in LiveComponents(typeof(MonoBehaviour)).ToArray()) Call(c, "OnApplicationQuit");
			PlayerPrefs.Save();
		}
	}
}
