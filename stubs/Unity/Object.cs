// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform and
// Behaviour. Objects live in the simulated world that UnityEngine.StandIn.Engine runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)] public class SerializeField : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) {} }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) {} }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float a, float b) {} }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float h = 8) {} }
	/// <summary>
	/// RequireComponent and DisallowMultipleComponent are accepted, but AddComponent does not act
	/// on them, whereas Unity adds the required components and refuses a second disallowed one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) {} }
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute {}
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) {} }
}

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextId;
		private readonly int m_id = ++s_nextId;
		private string m_name = "";
		internal bool m_destroyed;

		public virtual string name { get { return m_name; } set { m_name = value; } }
		public int GetInstanceID() { return m_id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object other ? this == other : (o == null && IsNull(this)); }
		public override int GetHashCode() { return m_id; }

		/// <summary>
		/// Destroy with no delay takes effect at once here, calling OnDisable and OnDestroy before
		/// it returns; Unity defers destruction to the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			if (t > 0f) Engine.After(t, () => Destroy(obj));
			else Engine.DestroyNow(obj);
		}
		public static void DestroyImmediate(Object obj) { Destroy(obj); }
		/// <summary>
		/// Does nothing here, so Engine.Reset still destroys the object; in Unity it survives scene
		/// loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) {}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.AllObjects().Where(g => g.activeInHierarchy)
				.SelectMany(g => type == typeof(GameObject) ? new Object[] { g } : g.m_components.Where(c => type.IsInstanceOfType(c)).Cast<Object>())
				.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent); }
		/// <summary>
		/// worldPositionStays is ignored: the copy keeps its local position under the parent, which
		/// Unity does only when it is false.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Clone(original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Instantiate(original, position, rotation, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T clone = (T)Engine.Clone(original, parent);
			GameObject go = clone as GameObject ?? (clone as Component)?.gameObject;
			// Only the position is set; the rotation argument is ignored, while Unity applies it
			// too.
			if (go != null) go.transform.position = position;
			return clone;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		public Transform transform { get; private set; }
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") {}
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			// Every GameObject gets a RectTransform here, whereas in Unity non-UI objects get a
			// plain Transform.
			transform = new RectTransform();
			transform.m_gameObject = this;
			m_components.Add(transform);
			Engine.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return !m_destroyed && m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c)); }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Engine.Subtree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.Trim('/').Split('/');
				GameObject root = Engine.AllObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
				Transform t = root?.transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
				return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
			}
			return Engine.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return Engine.AllObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (Component c in m_components.ToArray())
			{
				// The options argument is ignored, so a method no component defines passes
				// silently; with RequireReceiver Unity logs an error.
				if (c is MonoBehaviour mb) Engine.CallMessage(mb, methodName, value);
			}
		}
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (GameObject g in Engine.Subtree(this).Where(g => g.activeInHierarchy).ToArray()) g.SendMessage(methodName, value, options);
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject?.transform; } }
		public override string name { get { return m_gameObject?.name; } set { m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string t) { return m_gameObject.tag == t; }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { return m_gameObject.TryGetComponent(out component); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.BroadcastMessage(methodName, value, options); }
	}

	public class Transform : Component, IEnumerable
	{
		private Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return m_parent; } set { SetParent(value); } }
		public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }

		public Vector3 position
		{
			// World position is the sum of local positions up the chain, ignoring parent rotation
			// and scale, unlike Unity.
			get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent == null ? value : value - m_parent.position; }
		}
		/// <summary>
		/// rotation is just the local rotation and lossyScale below the local scale, without
		/// applying parents as Unity does.
		/// </summary>
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
		public Vector3 eulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return localScale; } }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == m_parent) return;
			bool was = gameObject.activeInHierarchy;
			Vector3 world = position;
			m_parent?.m_children.Remove(this);
			m_parent = newParent;
			newParent?.m_children.Add(this);
			if (worldPositionStays) position = world;
			if (was != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !was);
		}
		public int GetSiblingIndex() { return m_parent == null ? 0 : m_parent.m_children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Math.Max(0, Math.Min(index, m_parent.m_children.Count)), this);
		}
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t?.m_children.FirstOrDefault(c => c.name == part);
			}
			return t;
		}
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
		public void DetachChildren() { foreach (Transform c in m_children.ToArray()) c.SetParent(null); }
		public void Translate(Vector3 v) { localPosition += v; }
		public void Rotate(Vector3 euler) { localRotation = Quaternion.Euler(localRotation.eulerAngles + euler); }
		/// <summary>
		/// Empty here; Unity turns the transform to face the target.
		/// </summary>
		public void LookAt(Transform target) {}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// anchoredPosition is the x and y of localPosition, without the anchor and pivot offsets
		/// Unity applies.
		/// </summary>
		public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// offsetMin and offsetMax are plain fields linked to nothing, while in Unity they follow
		/// the anchors and sizeDelta.
		/// </summary>
		public Vector2 offsetMin, offsetMax;
		/// <summary>
		/// The size is sizeDelta alone, matching Unity only when anchorMin equals anchorMax.
		/// </summary>
		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
		public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size) { if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size; }
		public enum Axis { Horizontal, Vertical }
	}

	public class Behaviour : Component
	{
		private bool m_enabled = true;
		public bool enabled
		{
			get { return m_enabled; }
			set { if (m_enabled == value) return; m_enabled = value; Engine.EnabledChanged(this); }
		}
		public bool isActiveAndEnabled { get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal MonoBehaviour m_owner;
		internal object m_waitingOn;
		internal bool m_done;
		internal float m_resumeAt;
		internal Coroutine() {}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
		}
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, routine); }
		public void StopCoroutine(string methodName) { Engine.StopCoroutine(this, methodName); }
		public void StopAllCoroutines() { Engine.StopAllCoroutines(this); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return Engine.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
