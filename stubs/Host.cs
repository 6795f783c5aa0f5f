// Stands in for the Unity engine (headless): the player loop and the editor's part. Host runs
// frames on simulated time, builds the blank scenes and prefabs the scripts expect (public
// object fields filled with blank objects named after the field), feeds taps and the back key,
// and records exceptions thrown by scripts so tests can fail on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Host
	{
		// Panels that wait off screen until a dialog shows them: kept under the scene script's object.
		static readonly HashSet<string> parkedFields = new HashSet<string>
		{
			"listDialog", "listDialogComponent", "menuDialog", "menuDialog_EN", "menuDialog_CN", "creditDialog", "lawDialog",
			"gpgsDialog", "statusDialog", "collectDialog", "confirmCountDialog", "summonDialog", "SummonResultDialog", "dropItemDialog"
		};

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, (Type type, Action<GameObject> configure)> prefabs = new Dictionary<string, (Type, Action<GameObject>)>();
		static readonly Dictionary<string, Action<GameObject>> scenes = new Dictionary<string, Action<GameObject>>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<GameObject> waitingRoots = new List<GameObject>();
		static readonly List<Action> posted = new List<Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal static double time;
		internal static int frame;
		internal static bool mouseDown, escape, backHeld;
		static bool tapQueued, backQueued;
		static Selectable tapTarget;
		static string pendingScene;
		internal static string activeScene = "";

		/// <summary>Every exception logged (script callbacks, coroutine steps, handlers, posted actions, Debug.LogException).</summary>
		public static readonly List<string> Errors = new List<string>();

		/// <summary>Where Debug output goes; standard error when null.</summary>
		public static Action<string> Log;

		public static string PersistentDataPath
		{
			get { return Application.persistentDataPath; }
			set { Application.persistentDataPath = value; }
		}

		public static SystemLanguage SystemLanguage
		{
			get { return Application.systemLanguage; }
			set { Application.systemLanguage = value; }
		}

		/// <summary>Whether Handheld's activity indicator is showing.</summary>
		public static bool ActivityIndicator { get { return Handheld.indicator; } }

		/// <summary>Live root objects in sibling order (prefab assets excluded).</summary>
		public static List<GameObject> Roots { get { return roots.Where(g => !g.destroyed).ToList(); } }

		/// <summary>Throws the world away: objects, scene, time, PlayerPrefs cache, registrations, errors, input, paid marks.
		/// Keeps PersistentDataPath, SystemLanguage and Log.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects) Forget(go);
			foreach (Object o in resources.Values) if (o is GameObject go) Forget(go); else o.destroyed = true;
			objects.Clear(); roots.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); resources.Clear();
			prefabs.Clear(); scenes.Clear(); startQueue.Clear(); waitingRoots.Clear();
			lock (posted) posted.Clear();
			lock (Errors) Errors.Clear();
			time = 0; frame = 0;
			mouseDown = escape = tapQueued = backQueued = backHeld = false;
			tapTarget = null; pendingScene = null; activeScene = "";
			PlayerPrefs.Forget(); QualitySettings.Reset(); GooglePlayGames.PlayGamesPlatform.Forget(); UnityEngine.Purchasing.StandInStore.Forget();
			Handheld.indicator = false; AudioListener.volume = 1;
			Application.targetFrameRate = -1; GUI.color = Color.white;
		}

		static void Forget(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			foreach (Transform t in go.transform.children) Forget(t.go);
		}

		/// <summary>Resources.Load(path) gives a prefab root named after the last path segment holding `component`,
		/// its fields filled, then `configure` run on it. Instantiate builds and configures a fresh copy.</summary>
		public static void RegisterPrefab(string path, Type component, Action<GameObject> configure = null)
		{
			prefabs[path] = (component, configure);
		}

		/// <summary>Inspector values for scene `name`, run after it is built and before Awake.</summary>
		public static void RegisterScene(string name, Action<GameObject> configure = null)
		{
			scenes[name] = configure;
		}

		/// <summary>A live root holding `components` (fields filled). Awake/OnEnable run at the start of the
		/// next Frame, together with the other objects made this way, so tags can be set first.</summary>
		public static GameObject CreateObject(string name, params Type[] components)
		{
			GameObject go = new GameObject(name, null, false, true);
			foreach (Type t in components) Fill(Add(go, t), false, new List<Component>());
			waitingRoots.Add(go);
			return go;
		}

		/// <summary>Runs `action` in the posted-action phase of a later frame (thread safe).</summary>
		public static void Post(Action action)
		{
			lock (posted) posted.Add(action);
		}

		/// <summary>Next frame: Input.GetMouseButtonDown(0) is true, and the button (or toggle) on `target`
		/// is clicked if it is active, enabled and interactable. Returns whether it is clickable now.</summary>
		public static bool Tap(GameObject target)
		{
			return Tap(target == null ? null : target.GetComponent<Selectable>());
		}

		public static bool Tap(Button button) { return Tap((Selectable)button); }

		/// <summary>A tap on empty screen.</summary>
		public static bool Tap() { return Tap((Selectable)null); }

		static bool Tap(Selectable target)
		{
			tapQueued = true;
			tapTarget = target;
			return Clickable(target);
		}

		public static bool Clickable(Selectable s)
		{
			return s != null && s.isActiveAndEnabled && s.IsInteractable();
		}

		/// <summary>Next frame the back key is down: Input.GetKey(KeyCode.Escape) is true, and GetKeyDown too unless it was
		/// down the frame before (a key held over frames is a Back every frame).</summary>
		public static void Back() { backQueued = true; }

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Ceiling(seconds * 60 - 0.001); n > 0; n--) Frame();
		}

		/// <summary>One frame of 1/60 s: waiting objects wake (what their Awake destroyed goes at once), Start, the tap, Update, coroutines, OnGUI,
		/// posted actions, then Destroy and a requested scene load.</summary>
		public static void Frame()
		{
			frame++;
			time += 1.0 / 60;
			Release(waitingRoots);
			DestroyQueued();
			mouseDown = tapQueued;
			escape = backQueued && !backHeld;
			backHeld = backQueued;
			tapQueued = backQueued = false;
			Selectable tap = tapTarget;
			tapTarget = null;
			RunStarts();
			if (Clickable(tap))
			{
				if (tap is Button b) b.onClick.Invoke();
				else if (tap is Toggle t) t.isOn = !t.isOn;
			}
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runs(mb)) Call(mb, "Update");
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.steppedFrame == frame) continue;
				if (c.waitFor is WaitForSeconds && time < c.until - 1e-6) continue;
				if (c.waitFor is Coroutine inner && !inner.done) continue;
				Step(c);
			}
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runs(mb)) Call(mb, "OnGUI");
			Action[] actions;
			lock (posted) { actions = posted.ToArray(); posted.Clear(); }
			foreach (Action a in actions)
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			DestroyQueued();
			if (pendingScene != null) LoadScene();
			mouseDown = escape = false;
		}

		static bool Runs(MonoBehaviour mb) { return mb.started && !mb.destroyed && mb.enabled && mb.go.lifeActive; }

		static void RunStarts()
		{
			for (bool any = true; any;)
			{
				any = false;
				foreach (MonoBehaviour mb in startQueue.ToArray())
				{
					if (mb.destroyed) { startQueue.Remove(mb); continue; }
					if (!mb.enabled || !mb.go.lifeActive) continue;
					startQueue.Remove(mb);
					mb.started = any = true;
					Call(mb, "Start");
				}
			}
		}

		internal static void Write(string line)
		{
			Action<string> sink = Log;
			if (sink != null) sink(line);
			else Console.Error.WriteLine(line);
		}

		// ---- lifecycle ----

		// Brings the cached activity of `go` and its subtree up to date, running Awake/OnEnable or OnDisable.
		internal static void Sync(GameObject go)
		{
			Transform p = go.transform.parentT;
			bool now = !go.asset && !go.dying && !go.destroyed && go.activeSelf && (p == null ? !go.held : p.go.lifeActive);
			if (now == go.lifeActive) return;
			go.lifeActive = now;
			foreach (Component c in go.components.ToArray())
			{
				if (go.lifeActive != now) return;
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					if (now) Activate(mb);
					else Deactivate(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (go.lifeActive != now) return;
				Sync(child.go);
			}
		}

		internal static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
				if (mb.destroyed || !mb.go.lifeActive) return;
			}
			if (mb.enabled && !mb.onEnabled)
			{
				mb.onEnabled = true;
				Call(mb, "OnEnable");
			}
			if (!mb.started && !mb.queued)
			{
				mb.queued = true;
				startQueue.Add(mb);
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (mb.onEnabled)
			{
				mb.onEnabled = false;
				Call(mb, "OnDisable");
			}
			foreach (Coroutine c in coroutines) if (c.owner == mb) c.done = true;
		}

		// Disabling a script calls OnDisable but leaves its coroutines running, as in Unity.
		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.go == null || !mb.go.lifeActive || !mb.awoken) return;
			if (mb.enabled) Activate(mb);
			else if (mb.onEnabled)
			{
				mb.onEnabled = false;
				Call(mb, "OnDisable");
			}
		}

		static MethodInfo Message(Type type, string name)
		{
			if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			return messages[(type, name)] = found;
		}

		// Calls a Unity message; an exception is logged and recorded, and the frame goes on.
		static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Message(mb.GetType(), name);
			if (m == null) return;
			try
			{
				if (m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine) mb.StartCoroutine(routine);
			}
			catch (Exception e) { Debug.LogException(e); }
		}

		internal static void Step(Coroutine c)
		{
			c.steppedFrame = frame;
			try
			{
				if (c.owner.destroyed || !c.routine.MoveNext()) c.done = true;
				else
				{
					c.waitFor = c.routine.Current;
					if (c.waitFor is WaitForSeconds w) c.until = time + w.seconds;
				}
			}
			catch (Exception e)
			{
				c.done = true;
				Debug.LogException(e);
			}
			if (c.done) coroutines.Remove(c);
		}

		static void DestroyQueued()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			objects.RemoveAll(g => g.destroyed);
			roots.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done || c.owner.destroyed);
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				go.dying = true;
				Sync(go);
				List<GameObject> tree = new List<GameObject>();
				Subtree(go, tree);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
				}
				if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
				else roots.Remove(go);
				foreach (GameObject g in tree) Forget(g);
			}
			else if (o is MonoBehaviour mb)
			{
				Deactivate(mb);
				if (mb.awoken) Call(mb, "OnDestroy");
				mb.go.components.Remove(mb);
				mb.destroyed = true;
			}
			else if (o is Component c)
			{
				if (c is Transform) return;
				c.go.components.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		static void Subtree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform t in go.transform.children) Subtree(t.go, into);
		}

		// Roots built held (no lifecycle) become live together.
		static void Release(List<GameObject> held)
		{
			GameObject[] list = held.ToArray();
			held.Clear();
			foreach (GameObject go in list) go.held = false;
			foreach (GameObject go in list) if (!go.destroyed) Sync(go);
		}

		// ---- scenes and prefabs ----

		internal static void RequestScene(string name)
		{
			if (SceneType(name) == null) Debug.LogException(new ArgumentException("Scene '" + name + "' couldn't be loaded: no script named " + name + "."));
			else pendingScene = name;
		}

		static Type SceneType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t)) return t;
			}
			return null;
		}

		// A scene is a root named as the scene holding the script of that name; the script's own fields
		// become other roots, except the parked panels, which go under the script's object.
		static void LoadScene()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject root in roots.ToArray()) if (!root.dontDestroy) destroyQueue.Add(root);
			DestroyQueued();
			activeScene = name;
			List<GameObject> held = new List<GameObject>();
			GameObject sceneRoot = NewObject(name, null, false, held);
			Fill(Add(sceneRoot, SceneType(name)), true, new List<Component>(), held);
			scenes.TryGetValue(name, out Action<GameObject> configure);
			Configure(configure, sceneRoot);
			Release(held);
			DestroyQueued();
		}

		internal static GameObject BuildPrefab(string path, bool asset, string name, Vector3 position, Quaternion rotation)
		{
			(Type type, Action<GameObject> configure) = prefabs[path];
			List<GameObject> held = new List<GameObject>();
			GameObject root = NewObject(name ?? path.Substring(path.LastIndexOf('/') + 1), null, asset, held);
			root.prefabPath = path;
			Fill(Add(root, type), false, new List<Component>(), held);
			Configure(configure, root);
			root.transform.position = position;
			root.transform.rotation = rotation;
			Release(held);
			return root;
		}

		static void Configure(Action<GameObject> configure, GameObject root)
		{
			try { configure?.Invoke(root); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static GameObject NewObject(string name, Transform parent, bool asset, List<GameObject> held)
		{
			GameObject go = new GameObject(name, parent, asset, parent == null && !asset);
			if (go.held) held.Add(go);
			return go;
		}

		// A Selectable gets the Image it colours on the same object.
		static Component Add(GameObject go, Type type)
		{
			Component c = go.AddComponent(type);
			if (c is Selectable && go.GetComponent<Image>() == null) go.AddComponent<Image>();
			return c;
		}

		static bool IsObjectType(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

		// Fills the project script's public GameObject/Component fields that are still null with blank objects
		// named after the field (children of its object; roots for a scene script); a field typed as a
		// component above it points at that component; lists and arrays of them become empty.
		static void Fill(Component c, bool sceneScript, List<Component> above, List<GameObject> held = null)
		{
			if (!(c is MonoBehaviour) || c.GetType().Assembly == typeof(Host).Assembly) return;
			held = held ?? new List<GameObject>();
			above.Add(c);
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = f.FieldType;
				if (f.IsInitOnly || f.GetValue(c) != null) continue;
				object value = null;
				if (t.IsArray && IsObjectType(t.GetElementType())) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && IsObjectType(t.GetGenericArguments()[0])) value = Activator.CreateInstance(t);
				else if (IsObjectType(t) && !t.IsAbstract)
				{
					value = above.LastOrDefault(a => t.IsInstanceOfType(a));
					if (value == null)
					{
						Transform parent = sceneScript && !parkedFields.Contains(f.Name) ? null : c.transform;
						GameObject go = NewObject(f.Name, parent, c.gameObject.asset, held);
						if (t == typeof(GameObject)) value = go;
						else if (typeof(Transform).IsAssignableFrom(t)) value = go.transform;
						else
						{
							Component made = Add(go, t);
							Fill(made, false, above, held);
							value = made;
						}
					}
				}
				if (value != null) f.SetValue(c, value);
			}
			above.RemoveAt(above.Count - 1);
		}
	}
}
