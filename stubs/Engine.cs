// Stands in for the Unity engine (headless): UnityEngine.Object, GameObject, Component, Transform,
// RectTransform, Behaviour, MonoBehaviour and coroutines. Nothing is drawn; the lifecycle
// (Awake, OnEnable, Start, Update, OnDisable, OnDestroy) is driven by Host (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		readonly int id = ++lastId;
		internal string objName;
		internal bool destroyed;

		public string name
		{
			get { return this is Component c ? c.gameObject.objName : objName; }
			set { if (this is Component c) c.gameObject.objName = value; else objName = value; }
		}

		public int GetInstanceID() { return id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Unity's fake null: a destroyed object equals null.
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }

		public override int GetHashCode() { return id; }

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null)) Host.destroyQueue.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if (go == null) return;
			if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects.");
			else go.dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Host.objects)
			{
				if (!go.activeInHierarchy) continue;
				if (type == typeof(GameObject)) return go;
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject src = original is Component c ? c.gameObject : original as GameObject;
			// Only copies of a registered prefab can be made here, and anything else throws
			// NotSupportedException; Unity's Instantiate clones any GameObject or component, scene
			// objects included.
			if (src == null || src.prefabPath == null) throw new NotSupportedException("Instantiate copies registered prefabs only: " + original);
			GameObject copy = Host.BuildPrefab(src.prefabPath, false, src.name + "(Clone)", position, rotation);
			if (original is GameObject) return copy as T;
			return copy.GetComponent(original.GetType()) as T;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool asset, held, dying, dontDestroy, lifeActive;
		internal string prefabPath;
		bool active = true;

		public Transform transform { get; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return !asset && !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public GameObject(string name) : this(name, null, false, false) { }

		internal GameObject(string name, Transform parent, bool asset, bool held)
		{
			objName = name;
			this.asset = asset;
			this.held = held;
			// Every GameObject gets a RectTransform here, whereas Unity gives a plain Transform to
			// objects that are not UI elements.
			transform = new RectTransform { go = this };
			components.Add(transform);
			if (!asset) Host.objects.Add(this);
			if (parent != null)
			{
				transform.parentT = parent;
				parent.children.Add(transform);
			}
			else if (!asset) Host.roots.Add(this);
			Host.Sync(this);
		}

		public void SetActive(bool value)
		{
			active = value;
			Host.Sync(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			}
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			Component c = (Component)Activator.CreateInstance(type);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb && !asset)
			{
				Host.behaviours.Add(mb);
				if (lifeActive) Host.Activate(mb);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components) if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T t) list.Add(t);
			foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, list);
		}

		public static GameObject Find(string name)
		{
			// Only exact name matches on active objects are found; Unity's GameObject.Find also
			// takes a path containing '/' and walks the hierarchy by it.
			foreach (GameObject go in Host.objects) if (go.objName == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			// Any tag string is accepted and one that no object carries gives an empty array,
			// unlike Unity, which throws a UnityException for a tag not defined in the project.
			foreach (GameObject go in Host.objects) if (go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}

		// Calls methodName (any access, no argument or one) on every MonoBehaviour of this active object.
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component c in components.ToArray())
				{
					if (!(c is MonoBehaviour)) continue;
					for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
					{
						MethodInfo m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
							x => x.Name == methodName && x.GetParameters().Length <= 1);
						if (m == null) continue;
						received = true;
						try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { value } : null, null); }
						catch (Exception e) { Debug.LogException(e); }
						break;
					}
				}
			}
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver on " + objName);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
	}

	// Positions ignore parent rotation and scale: world position = parent position + local position.
	public class Transform : Component
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.position + localPosition; }
			set { localPosition = parentT == null ? value : value - parentT.position; }
		}

		/// <summary>
		/// rotation is just localRotation and ignores the parent's rotation, whereas in Unity it is
		/// the world rotation combined through all parents.
		/// </summary>
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

		public Transform parent { get { return parentT; } set { SetParent(value); } }

		public Transform root { get { return parentT == null ? this : parentT.root; } }

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentT)) return;
			Vector3 world = position;
			bool keep = root.go.dontDestroy;
			if (parentT != null) parentT.children.Remove(this);
			else if (!go.asset) Host.roots.Remove(go);
			parentT = parent;
			if (parent != null) parent.children.Add(this);
			else if (!go.asset)
			{
				Host.roots.Add(go);
				go.dontDestroy = keep;
			}
			if (worldPositionStays) position = world;
			Host.Sync(go);
		}

		public void SetSiblingIndex(int index)
		{
			if (parentT == null)
			{
				Host.roots.Remove(go);
				Host.roots.Insert(Math.Clamp(index, 0, Host.roots.Count), go);
				return;
			}
			parentT.children.Remove(this);
			parentT.children.Insert(Math.Clamp(index, 0, parentT.children.Count), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
	}

	// anchoredPosition is the x/y of localPosition (centred anchors); rect is sizeDelta around the pivot.
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}

	public class Behaviour : Component
	{
		bool on = true;

		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				if (this is MonoBehaviour mb) Host.EnabledChanged(mb);
			}
		}

		public bool isActiveAndEnabled { get { return on && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onEnabled, started, queued;

		// Runs the first step now, then one step per frame after Update (WaitForSeconds counts simulated time).
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.lifeActive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { routine = routine, owner = this };
			Host.coroutines.Add(c);
			Host.Step(c);
			return c;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waitFor;
		internal double until;
		internal int steppedFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		/// <summary>
		/// Only the one-type constructor is given; Unity's RequireComponent also takes two or three
		/// types.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
