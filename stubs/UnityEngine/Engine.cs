// Stand-in for the Unity engine's player loop, and the host's handle on it (not a Unity API):
// scenes built by registered builders, prefabs kept outside the scenes, the messages (Awake,
// OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit) found by
// name as Unity does, coroutines, Invoke, end-of-frame destruction, Instantiate's copy, and the
// blank placeholders that stand for the Inspector's references when a builder makes an object.
// One frame is 1/60 s of game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal class SceneData
		{
			public string name;
			public int buildIndex;
			public bool isLoaded = true;
			public readonly List<GameObject> roots = new List<GameObject>();
		}

		public const float FrameTime = 1f / 60f;
		const int PlaceholderDepth = 6;
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<int, KeyValuePair<string, Action>> s_builders = new Dictionary<int, KeyValuePair<string, Action>>();
		static readonly List<SceneData> s_scenes = new List<SceneData>();
		static readonly SceneData s_dontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
		internal static SceneData s_active;
		static SceneData s_target;
		static int s_building, s_prefabMode;
		static List<Component> s_built = new List<Component>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
		static int s_pendingScene = -1, s_pendingFrames;
		static LoadSceneMode s_pendingMode;
		static AsyncOperation s_pendingOp;
		internal static int s_frame;
		internal static double s_time, s_unscaledTime;

		class PendingInvoke
		{
			public MonoBehaviour target;
			public string method;
			public double time;
		}

		/// <summary>Runs as each frame begins: where the host waits for work the frame depends on.</summary>
		public static event Action FrameStarting;

		/// <summary>Runs before rendering in each frame: where the UI lays itself out.</summary>
		public static event Action BeforeRender;

		public static bool QuitRequested { get; private set; }

		// ---- The host's handle ----

		public static void RegisterScene(int buildIndex, string name, Action build)
		{
			s_builders[buildIndex] = new KeyValuePair<string, Action>(name, build);
		}

		/// <summary>A prefab asset: outside every scene, it gets no messages until it is instantiated.</summary>
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			s_prefabMode++;
			try {
				var g = new GameObject(name, components);
				if (s_building == 0) FillBuilt();
				return g;
			} finally {
				s_prefabMode--;
			}
		}

		/// <summary>A new object in the running scene, as a developer drops a script into it in the editor.</summary>
		public static GameObject AddToScene(string name, params Type[] components)
		{
			GameObject g = null;
			s_building++;
			try {
				g = new GameObject(name, components);
				FillBuilt();
			} finally {
				s_building--;
			}
			WakeTree(g.transform);
			return g;
		}

		/// <summary>Forgets every object, scene and timer, as a new start of the player does.</summary>
		public static void Reset()
		{
			foreach (var g in s_scenes.Concat(new[] { s_dontDestroy }).SelectMany(s => s.roots).ToArray()) MarkDestroyed(g);
			s_scenes.Clear();
			s_dontDestroy.roots.Clear();
			s_active = s_target = null;
			s_building = s_prefabMode = 0;
			s_built = new List<Component>();
			s_behaviours.Clear();
			s_startQueue.Clear();
			s_coroutines.Clear();
			s_destroyQueue.Clear();
			s_invokes.Clear();
			s_pendingScene = -1;
			s_pendingOp = null;
			s_frame = 0;
			s_time = s_unscaledTime = 0;
			Time.timeScale = 1f;
			QuitRequested = false;
			Input.s_touches = new Touch[0];
			Resources.ClearCache();
			PlayerPrefs.Forget();
			SceneManager.ClearHandlers();
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n && !QuitRequested; i++) Frame();
		}

		public static void RunSeconds(float seconds) { Frames((int)Math.Ceiling(seconds / FrameTime - 1e-4)); }

		/// <summary>
		/// No FixedUpdate is ever sent here, unlike Unity's loop; the order is scene load, Start,
		/// Update, Invoke, coroutines, LateUpdate, layout, OnGUI, end-of-frame coroutines, then
		/// destruction.
		/// </summary>
		public static void Frame()
		{
			FrameStarting?.Invoke();
			s_frame++;
			// Time stays 0 in the first frame and then advances one fixed step per frame, so after
			// 61 frames Time.time is 1 at timeScale 1, however long the frames really took.
			if (s_frame > 1) {
				s_time += FrameTime * Time.timeScale;
				s_unscaledTime += FrameTime;
			}
			LoadPendingScene();
			RunStarts();
			foreach (var mb in s_behaviours.ToArray())
				if (mb.m_started && Running(mb)) Call(mb, "Update");
			RunInvokes();
			RunCoroutines(false);
			foreach (var mb in s_behaviours.ToArray())
				if (mb.m_started && Running(mb)) Call(mb, "LateUpdate");
			BeforeRender?.Invoke();
			foreach (var mb in s_behaviours.ToArray())
				if (mb.m_started && Running(mb) && FindMethod(mb.GetType(), "OnGUI") != null) {
					GUILayout.Begin();
					Call(mb, "OnGUI");
				}
			RunCoroutines(true);
			RunDestroyQueue();
		}

		/// <summary>Application.Quit: OnApplicationQuit to every live behaviour, then the host stops.</summary>
		public static void Quit()
		{
			foreach (var mb in s_behaviours.ToArray())
				if (!mb.m_destroyed) Call(mb, "OnApplicationQuit");
			QuitRequested = true;
		}

		/// <summary>Every live object of the loaded scenes, in hierarchy order.</summary>
		public static IEnumerable<GameObject> AllObjects()
		{
			foreach (var root in Roots())
				foreach (var t in Walk(root.transform)) yield return t.gameObject;
		}

		public static IEnumerable<GameObject> Roots()
		{
			return s_scenes.Concat(new[] { s_dontDestroy }).SelectMany(s => s.roots).ToArray();
		}

		static IEnumerable<Transform> Walk(Transform t)
		{
			yield return t;
			foreach (var c in t.m_children.ToArray())
				foreach (var d in Walk(c)) yield return d;
		}

		/// <summary>Calls a method by name on every component of a type, as an animation event or a button would.</summary>
		public static object CallMethod(Component target, string method, params object[] args)
		{
			var m = FindMethod(target.GetType(), method, args.Length);
			if (m == null) throw new MissingMethodException(target.GetType().Name, method);
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		// ---- Objects ----

		internal static void Register(GameObject g)
		{
			var t = new Transform();
			t.m_gameObject = g;
			g.m_transform = t;
			g.m_components.Add(t);
			if (s_prefabMode > 0) {
				g.m_isPrefab = true;
				return;
			}
			g.m_scene = s_target ?? s_active ?? NewScene("Untitled", -1);
			g.m_scene.roots.Add(g);
		}

		internal static SceneData LoadedScene(int buildIndex) { return s_scenes.FirstOrDefault(s => s.buildIndex == buildIndex); }

		static SceneData NewScene(string name, int index)
		{
			var sd = new SceneData { name = name, buildIndex = index };
			s_scenes.Add(sd);
			if (s_active == null) s_active = sd;
			return sd;
		}

		internal static bool IsPrefab(GameObject g) { return g.transform.root.gameObject.m_isPrefab; }

		static bool Quiet(GameObject g) { return s_building > 0 || IsPrefab(g); }

		internal static bool Running(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy;
		}

		internal static Component AddComponent(GameObject g, Type type)
		{
			if (type == typeof(RectTransform)) return ToRectTransform(g);
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req == typeof(RectTransform)) ToRectTransform(g);
					else if (req != null && !req.IsAbstract && g.GetComponent(req) == null) AddComponent(g, req);
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = g;
			g.m_components.Add(c);
			if (s_building > 0 || s_prefabMode > 0) {
				// During building, values from Resources/Prefabs/<type name>, when that text
				// exists, are written over the new component's fields, giving it the values a
				// scene would set; Unity's AddComponent sets none.
				var json = Resources.Load<TextAsset>("Prefabs/" + type.Name);
				if (json != null) JsonUtility.FromJsonOverwrite(json.text, c);
				s_built.Add(c);
			} else if (!IsPrefab(g) && g.activeInHierarchy && c is MonoBehaviour mb) {
				Wake(mb);
			}
			return c;
		}

		static RectTransform ToRectTransform(GameObject g)
		{
			var old = g.m_transform;
			if (old is RectTransform r) return r;
			var rt = new RectTransform();
			rt.m_gameObject = g;
			rt.m_parent = old.m_parent;
			if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
			rt.m_children.AddRange(old.m_children);
			foreach (var c in rt.m_children) c.m_parent = rt;
			rt.localPosition = old.m_localPosition;
			rt.m_localRotation = old.m_localRotation;
			rt.m_localScale = old.m_localScale;
			g.m_components[0] = rt;
			g.m_transform = rt;
			old.m_destroyed = true;
			return rt;
		}

		internal static void Reparent(Transform t, Transform p)
		{
			var g = t.gameObject;
			bool wasActive = g.activeInHierarchy, wasPrefab = IsPrefab(g);
			if (t.m_parent != null) t.m_parent.m_children.Remove(t);
			else if (g.m_scene != null) g.m_scene.roots.Remove(g);
			var scene = t.root.gameObject.m_scene;
			t.m_parent = p;
			if (p != null) {
				p.m_children.Add(t);
				g.m_scene = null;
				g.m_isPrefab = false;
			} else if (!wasPrefab) {
				g.m_scene = scene ?? s_active;
				g.m_scene.roots.Add(g);
			} else {
				g.m_isPrefab = true;
			}
			if (!Quiet(g) && wasActive != g.activeInHierarchy) {
				if (g.activeInHierarchy) WakeTree(t);
				else SleepTree(t);
			}
		}

		internal static void SetActive(GameObject g, bool value)
		{
			if (g.m_activeSelf == value) return;
			bool was = g.activeInHierarchy;
			g.m_activeSelf = value;
			if (Quiet(g) || was == g.activeInHierarchy) return;
			if (value) WakeTree(g.transform);
			else SleepTree(g.transform);
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.m_enabled == value) return;
			b.m_enabled = value;
			var mb = b as MonoBehaviour;
			if (mb == null || mb.m_destroyed || Quiet(mb.gameObject) || !mb.m_awoken) return;
			if (value && mb.gameObject.activeInHierarchy) Enable(mb);
			else if (!value && mb.m_onEnableSent) {
				mb.m_onEnableSent = false;
				Call(mb, "OnDisable");
			}
		}

		static void WakeTree(Transform t)
		{
			if (!t.gameObject.activeInHierarchy) return;
			foreach (var c in t.gameObject.m_components.ToArray())
				if (c is MonoBehaviour mb && t.gameObject.activeInHierarchy) Wake(mb);
			foreach (var child in t.m_children.ToArray()) WakeTree(child);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (mb.m_destroyed) return;
			if (!mb.m_awoken) {
				mb.m_awoken = true;
				s_behaviours.Add(mb);
				Call(mb, "Awake");
			}
			if (mb.m_enabled && mb.gameObject.activeInHierarchy && !mb.m_destroyed) Enable(mb);
		}

		static void Enable(MonoBehaviour mb)
		{
			if (mb.m_onEnableSent) return;
			mb.m_onEnableSent = true;
			Call(mb, "OnEnable");
			if (!mb.m_started) s_startQueue.Add(mb);
		}

		static void SleepTree(Transform t)
		{
			foreach (var child in t.m_children.ToArray()) SleepTree(child);
			foreach (var c in t.gameObject.m_components.ToArray())
				if (c is MonoBehaviour mb) {
					if (mb.m_onEnableSent) {
						mb.m_onEnableSent = false;
						Call(mb, "OnDisable");
					}
					mb.StopAllCoroutines();
				}
		}

		static void RunStarts()
		{
			for (int guard = 0; s_startQueue.Count > 0 && guard < 100; guard++) {
				var batch = s_startQueue.ToArray();
				s_startQueue.Clear();
				foreach (var mb in batch)
					if (!mb.m_started && Running(mb) && !DestroyPending(mb)) {
						mb.m_started = true;
						Call(mb, "Start");
					}
			}
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			var g = target as GameObject ?? (target as Component)?.gameObject;
			// A child object, or one outside every scene, is left as it is without a word; Unity
			// logs a warning for a child.
			if (g == null || g.transform.m_parent != null || g.m_scene == null) return;
			g.m_scene.roots.Remove(g);
			g.m_scene = s_dontDestroy;
			s_dontDestroy.roots.Add(g);
		}

		/// <summary>A behaviour destroyed, with its object, earlier in the frame gets no Start, as in Unity.</summary>
		static bool DestroyPending(MonoBehaviour mb)
		{
			foreach (var d in s_destroyQueue)
				if (d.Value <= s_time + 1e-6 && (d.Key == (Object)mb || (d.Key is GameObject g && mb.transform.IsChildOf(g.transform)))) return true;
			return false;
		}

		internal static void Destroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null)) return;
			s_destroyQueue.Add(new KeyValuePair<Object, double>(obj, s_time + t));
		}

		static void RunDestroyQueue()
		{
			var due = s_destroyQueue.Where(d => d.Value <= s_time + 1e-6).ToArray();
			foreach (var d in due) {
				s_destroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
			if (obj is GameObject g) {
				var t = g.transform;
				if (!Quiet(g) && g.activeInHierarchy) SleepTree(t);
				if (!Quiet(g)) foreach (var d in Walk(t).ToArray())
					foreach (var c in d.gameObject.m_components.ToArray())
						if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
				if (t.m_parent != null) t.m_parent.m_children.Remove(t);
				else if (g.m_scene != null) g.m_scene.roots.Remove(g);
				MarkDestroyed(g);
			} else if (obj is Component c) {
				// Destroying a Transform does nothing here, silently; Unity also refuses but logs
				// an error.
				if (c is Transform) return;
				if (c is MonoBehaviour mb && !Quiet(mb.gameObject)) {
					if (mb.m_onEnableSent) {
						mb.m_onEnableSent = false;
						Call(mb, "OnDisable");
					}
					mb.StopAllCoroutines();
					if (mb.m_awoken) Call(mb, "OnDestroy");
				}
				c.gameObject.m_components.Remove(c);
				c.m_destroyed = true;
				if (c is MonoBehaviour m) s_behaviours.Remove(m);
			} else {
				obj.m_destroyed = true;
			}
		}

		static void MarkDestroyed(GameObject g)
		{
			foreach (var t in Walk(g.transform).ToArray()) {
				foreach (var c in t.gameObject.m_components) {
					c.m_destroyed = true;
					if (c is MonoBehaviour mb) {
						s_behaviours.Remove(mb);
						foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
					}
				}
				t.gameObject.m_destroyed = true;
			}
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (var g in AllObjects()) {
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (var c in g.m_components.ToArray())
					if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// ---- Messages ----

		internal static MethodInfo FindMethod(Type type, string name, int args = -1)
		{
			string key = type.FullName + "::" + name + "/" + args;
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(Members).Where(m => m.Name == name && !m.IsGenericMethodDefinition && (args < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == args))
					.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			s_methods[key] = found;
			return found;
		}

		internal static void Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
		{
			var m = FindMethod(mb.GetType(), name);
			if (m == null) return;
			try {
				var p = m.GetParameters();
				var r = m.Invoke(mb, p.Length == 0 ? null : new[] { withArg ? arg : (p[0].HasDefaultValue ? p[0].DefaultValue : null) });
				if (r is IEnumerator e && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		internal static void SendMessage(GameObject g, string name, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in g.m_components.ToArray())
				if (c is MonoBehaviour mb && FindMethod(mb.GetType(), name) != null) {
					received = true;
					Call(mb, name, value, true);
				}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Invoke(MonoBehaviour mb, string method, float time)
		{
			s_invokes.Add(new PendingInvoke { target = mb, method = method, time = s_time + time });
		}

		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			s_invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour mb, string method)
		{
			return s_invokes.Any(i => i.target == (object)mb && i.method == method);
		}

		static void RunInvokes()
		{
			foreach (var i in s_invokes.Where(i => i.time <= s_time + 1e-6).ToArray()) {
				s_invokes.Remove(i);
				if (!i.target.m_destroyed) Call(i.target, i.method);
			}
		}

		// ---- Coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			var c = new Coroutine(mb, routine);
			mb.m_coroutines.Add(c);
			s_coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (!c.m_done) {
				bool more;
				try {
					more = c.m_routine.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					more = false;
				}
				if (!more || c.m_done) {
					c.Stop();
					s_coroutines.Remove(c);
					return;
				}
				var y = c.m_routine.Current;
				c.m_wait = y;
				c.m_readyFrame = s_frame + 1;
				if (y is WaitForSeconds w) c.m_readyTime = s_time + w.m_seconds;
				if (y is IEnumerator e2 && !(y is CustomYieldInstruction)) {
					var child = new Coroutine(c.m_owner, e2);
					c.m_owner.m_coroutines.Add(child);
					s_coroutines.Add(child);
					c.m_wait = child;
					Step(child);
					if (child.m_done) continue;
				}
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in s_coroutines.ToArray()) {
				if (c.m_done) continue;
				if (c.m_owner.m_destroyed) {
					c.Stop();
					s_coroutines.Remove(c);
					continue;
				}
				if (Ready(c, endOfFrame)) Step(c);
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			var w = c.m_wait;
			if (w is WaitForEndOfFrame) return endOfFrame && s_frame >= c.m_readyFrame - 1;
			if (endOfFrame || s_frame < c.m_readyFrame) return false;
			if (w is WaitForSeconds) return s_time >= c.m_readyTime - 1e-6;
			if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
			if (w is Coroutine child) return child.m_done;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		// ---- Scenes ----

		internal static void RequestLoad(int index, LoadSceneMode mode, AsyncOperation op)
		{
			s_pendingScene = index;
			s_pendingMode = mode;
			s_pendingOp = op;
			// An asynchronous load always takes three frames here, progress going 0.3, 0.6, 0.9,
			// then waits at 0.9 while allowSceneActivation is false; Unity's timing depends on the
			// scene.
			s_pendingFrames = op == null ? 0 : 3;
		}

		static void LoadPendingScene()
		{
			if (s_pendingScene < 0) return;
			if (s_pendingFrames > 0) {
				s_pendingFrames--;
				s_pendingOp.m_progress = Math.Min(0.9f, s_pendingOp.m_progress + 0.3f);
				if (s_pendingFrames > 0 || !s_pendingOp.allowSceneActivation) {
					s_pendingFrames = Math.Max(s_pendingFrames, 1);
					return;
				}
			}
			int index = s_pendingScene;
			var op = s_pendingOp;
			s_pendingScene = -1;
			s_pendingOp = null;
			LoadNow(index, s_pendingMode);
			if (op != null) op.Complete();
		}

		internal static void LoadNow(int index, LoadSceneMode mode)
		{
			KeyValuePair<string, Action> builder;
			if (!s_builders.TryGetValue(index, out builder)) {
				Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
				return;
			}
			if (mode == LoadSceneMode.Single) {
				foreach (var old in s_scenes.ToArray()) {
					foreach (var g in old.roots.ToArray()) DestroyNow(g);
					old.isLoaded = false;
					s_scenes.Remove(old);
				}
				s_active = null;
			}
			var sd = NewScene(builder.Key, index);
			if (mode == LoadSceneMode.Single) s_active = sd;
			Build(sd, builder.Value);
			SceneManager.OnLoaded(new Scene(sd), mode);
		}

		static void Build(SceneData sd, Action builder)
		{
			var previous = s_target;
			s_target = sd;
			s_building++;
			try {
				builder();
			} catch (Exception e) {
				Debug.LogException(e);
			} finally {
				FillBuilt();
				s_building--;
				s_target = previous;
			}
			foreach (var root in sd.roots.ToArray()) WakeTree(root.transform);
		}

		// ---- Placeholders ----

		static void FillBuilt()
		{
			while (s_built.Count > 0) {
				var batch = s_built;
				s_built = new List<Component>();
				foreach (var c in batch) FillFields(c, c.gameObject, Depth(c.gameObject), 0);
			}
		}

		static int Depth(GameObject g)
		{
			int d = 0;
			for (var t = g.transform; t != null; t = t.m_parent) if (t.gameObject.m_placeholderDepth > d) d = t.gameObject.m_placeholderDepth;
			return d;
		}

		static bool IsGameType(Type t) { return t.Assembly != typeof(Engine).Assembly; }

		internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool gameOnly)
		{
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) {
				if (gameOnly && !IsGameType(t)) yield break;
				foreach (var f in t.GetFields(Members))
					if (!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						yield return f;
			}
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
		}

		static void FillFields(object target, GameObject owner, int depth, int nesting)
		{
			// A class nested more than three levels below the component keeps its constructor's
			// values, so its strings can stay null, where Unity fills serializable classes down to
			// ten levels.
			if (nesting > 3) return;
			foreach (var f in SerializedFields(target.GetType(), true)) {
				var ft = f.FieldType;
				var v = f.GetValue(target);
				if (typeof(Object).IsAssignableFrom(ft)) {
					// Unity leaves an unassigned reference null; here it gets a blank object, so
					// code that reads the Inspector's reference finds one.
					if ((Object)v == null) f.SetValue(target, Placeholder(ft, f.Name, owner, depth));
				} else if (ft == typeof(string)) {
					if (v == null) f.SetValue(target, "");
				} else if (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) {
					var et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
					if (v == null) f.SetValue(target, v = ft.IsArray ? (object)Array.CreateInstance(et, 0) : Activator.CreateInstance(ft));
					var list = (IList)v;
					for (int i = 0; i < list.Count; i++) {
						if (typeof(Object).IsAssignableFrom(et) && (Object)list[i] == null) list[i] = Placeholder(et, f.Name, owner, depth);
						else if (IsSerializableClass(et) && et.GetConstructor(Type.EmptyTypes) != null) {
							if (list[i] == null) list[i] = Activator.CreateInstance(et);
							if (IsGameType(et)) FillFields(list[i], owner, depth, nesting + 1);
						}
					}
				} else if (IsSerializableClass(ft) && ft.GetConstructor(Type.EmptyTypes) != null) {
					if (v == null) f.SetValue(target, v = Activator.CreateInstance(ft));
					if (IsGameType(ft)) FillFields(v, owner, depth, nesting + 1);
				}
			}
		}

		static readonly Dictionary<string, string> s_concrete = new Dictionary<string, string> {
			{ "UnityEngine.UI.Graphic", "UnityEngine.UI.Image" }, { "UnityEngine.UI.MaskableGraphic", "UnityEngine.UI.Image" },
			{ "UnityEngine.UI.Selectable", "UnityEngine.UI.Button" }, { "UnityEngine.UI.LayoutGroup", "UnityEngine.UI.VerticalLayoutGroup" },
			{ "UnityEngine.UI.HorizontalOrVerticalLayoutGroup", "UnityEngine.UI.VerticalLayoutGroup" },
			{ "UnityEngine.Texture", "UnityEngine.Texture2D" }, { "TMPro.TMP_Text", "TMPro.TextMeshProUGUI" },
		};

		static Type Concrete(Type t)
		{
			if (!t.IsAbstract && !t.IsInterface) return t;
			string name;
			// An abstract field type is filled with the concrete type listed here, e.g. a Graphic
			// slot gets an Image; a type not listed gets nothing.
			return s_concrete.TryGetValue(t.FullName, out name) ? typeof(Engine).Assembly.GetType(name) : null;
		}

		static Object Placeholder(Type ft, string field, GameObject owner, int depth)
		{
			var type = Concrete(ft);
			// Past six levels of blank objects within blank objects, or for an abstract type with
			// no listed concrete type, the reference stays null as in Unity.
			if (type == null || depth >= PlaceholderDepth || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
			// A field whose name contains prefab, in any case, gets an object outside every scene
			// that receives no messages until instantiated.
			bool prefab = owner == null || field.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			if (type == typeof(GameObject)) return Child(field, owner, prefab, depth);
			if (typeof(Component).IsAssignableFrom(type)) {
				// A slot for one of the game's components that the object or a parent carries
				// points at that one: in a scene, such a reference goes back to its controller.
				for (var t = prefab || !IsGameType(type) ? null : owner.transform; t != null; t = t.m_parent)
					foreach (var c in t.gameObject.m_components)
						if (type.IsInstanceOfType(c)) return c;
				var g = Child(field, owner, prefab, depth);
				if (type == typeof(Transform)) return g.transform;
				if (type == typeof(RectTransform)) return ToRectTransform(g);
				return AddComponent(g, type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				var so = ScriptableObject.CreateInstance(type);
				so.name = field;
				FillFields(so, null, depth + 1, 0);
				return so;
			}
			// Other engine assets, such as a Texture2D for a Texture field, come as blank
			// instances named after the field.
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = field;
			return asset;
		}

		/// <summary>
		/// A placeholder stands for the scene's object in that slot, which had the parts (text,
		/// image, animator, the game's own components) that the game's code looks for on it:
		/// asked for one it lacks, it gets one, made as a builder makes it.
		/// </summary>
		internal static Component PlaceholderPart(GameObject g, Type type)
		{
			// Only objects made to fill empty references grow parts; a scene object asked for a
			// part it lacks gets null, as in Unity.
			if (g.m_placeholderDepth == 0 || g.m_destroyed || type.IsAbstract || type.IsInterface
				|| !typeof(Component).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type)) return null;
			Component c;
			s_building++;
			try {
				c = AddComponent(g, type);
				FillBuilt();
			} finally {
				s_building--;
			}
			if (c is MonoBehaviour mb && !Quiet(g) && g.activeInHierarchy) Wake(mb);
			return c;
		}

		static GameObject Child(string name, GameObject owner, bool prefab, int depth)
		{
			if (prefab) s_prefabMode++;
			var g = new GameObject(name);
			if (prefab) s_prefabMode--;
			g.m_placeholderDepth = depth + 1;
			if (owner != null && owner.transform is RectTransform) ToRectTransform(g);
			if (!prefab) g.transform.SetParent(owner.transform, false);
			return g;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null) {
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			s_prefabMode += parent != null && IsPrefab(parent.gameObject) ? 1 : 0;
			s_building++;
			GameObject root;
			try {
				root = CloneTree(go, map);
				root.name = go.name + "(Clone)";
				foreach (var pair in map.ToArray())
					if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
				var rt = root.transform;
				if (parent != null) Reparent(rt, parent);
				var src = go.transform;
				if (position.HasValue) {
					rt.position = position.Value;
					rt.rotation = rotation ?? Quaternion.identity;
				} else if (worldSpace) {
					rt.position = src.position;
					rt.rotation = src.rotation;
				}
			} finally {
				s_building--;
				if (parent != null && IsPrefab(parent.gameObject)) s_prefabMode--;
			}
			if (!Quiet(root)) WakeTree(root.transform);
			return original is Component oc ? (Object)map[oc] : root;
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name);
			map[src] = g;
			g.tag = src.tag;
			g.layer = src.layer;
			g.m_activeSelf = src.m_activeSelf;
			g.m_placeholderDepth = src.m_placeholderDepth;
			var st = src.transform;
			if (st is RectTransform srt) {
				var rt = ToRectTransform(g);
				rt.anchorMin = srt.anchorMin;
				rt.anchorMax = srt.anchorMax;
				rt.pivot = srt.pivot;
				rt.sizeDelta = srt.sizeDelta;
				rt.m_anchoredPosition = srt.m_anchoredPosition;
				rt.m_z = srt.m_z;
			} else {
				g.transform.m_localPosition = st.m_localPosition;
			}
			g.transform.m_localRotation = st.m_localRotation;
			g.transform.m_localScale = st.m_localScale;
			map[st] = g.transform;
			foreach (var c in src.m_components) {
				if (c is Transform || c.m_destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_gameObject = g;
				g.m_components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in st.m_children.ToArray()) {
				var cc = CloneTree(child.gameObject, map);
				cc.transform.m_parent = g.transform;
				cc.m_scene?.roots.Remove(cc);
				cc.m_scene = null;
				cc.m_isPrefab = false;
				g.transform.m_children.Add(cc.transform);
			}
			return g;
		}

		static readonly HashSet<Type> s_coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

		/// <summary>
		/// Copies what Unity serializes: in the game's classes, public and [SerializeField] fields; in
		/// the stand-in's own components every field but [NonSerialized] ones. References into the
		/// copied hierarchy point at the copy; lists, arrays and serializable classes are copied.
		/// </summary>
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				if (s_coreTypes.Contains(t)) continue;
				bool game = IsGameType(t);
				foreach (var f in t.GetFields(Members)) {
					if (f.IsStatic || f.IsNotSerialized || f.IsLiteral) continue;
					if (game && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Copyable(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, game));
				}
			}
		}

		static bool Copyable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Copyable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface;
		}

		static object CopyValue(object v, Dictionary<object, object> map, bool game)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) {
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			var t = v.GetType();
			if (v is Array a) {
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, game), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var item in (IList)v) nl.Add(CopyValue(item, map, game));
				return nl;
			}
			if (t.IsValueType) return v;
			if (!t.IsSerializable || t.GetConstructor(Type.EmptyTypes) == null) return v;
			var copy = Activator.CreateInstance(t);
			CopyFields(v, copy, map);
			return copy;
		}
	}
}
