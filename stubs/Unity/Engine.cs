// Stand-in for the Unity engine's player loop: the simulated clock, the frame loop that the host and
// the tests advance, object lifecycle messages, coroutines, Invoke and cloning (Instantiate).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine.StandIn
{
	/// <summary>Where the stand-ins keep their files and which device this process is.</summary>
	public static class Settings
	{
		public static string DeviceName = Environment.GetEnvironmentVariable("LUDO_DEVICE") ?? "device1";
		public static string DataFolder = Environment.GetEnvironmentVariable("LUDO_DATA")
			?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ludoparty");
		public static string ResourcesFolder = Environment.GetEnvironmentVariable("LUDO_RESOURCES")
			?? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string DeviceFolder { get { string d = System.IO.Path.Combine(DataFolder, DeviceName); System.IO.Directory.CreateDirectory(d); return d; } }
	}

	public static class Engine
	{
		public const float FrameTime = 1f / 30f;
		public const float FixedStep = 0.02f;

		private static readonly List<GameObject> s_objects = new List<GameObject>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<(float at, Action action)> s_timed = new List<(float, Action)>();
		private static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
		private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		private static int s_pendingIO;
		private static float s_fixedAccumulator;
		private static bool s_loading;
		public static Thread MainThread = Thread.CurrentThread;

		/// <summary>Per-frame work of the engine-side packages (tweens), run after Update.</summary>
		internal static event Action PackageUpdate;

		private class InvokeEntry { public MonoBehaviour target; public string method; public float at; public float repeat; }
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();

		/// <summary>Stand-ins with per-process state clear it here, as a new start of the app would.</summary>
		public static event Action Resetting;

		/// <summary>Destroys the whole world and resets the clock, for a new scene or a new test.</summary>
		public static void Reset()
		{
			Resetting?.Invoke();
			foreach (GameObject g in s_objects.ToArray()) g.m_destroyed = true;
			foreach (GameObject g in s_objects) foreach (Component c in g.m_components) c.m_destroyed = true;
			s_objects.Clear(); s_coroutines.Clear(); s_timed.Clear(); s_invokes.Clear();
			while (s_posted.TryDequeue(out _)) {}
			Time.Reset();
			s_fixedAccumulator = 0f;
			MainThread = Thread.CurrentThread;
			GUI.Labels.Clear();
		}

		internal static IEnumerable<GameObject> AllObjects() { return s_objects.Where(g => !g.m_destroyed).ToArray(); }
		public static IEnumerable<GameObject> Roots() { return AllObjects().Where(g => g.transform.parent == null); }
		internal static IEnumerable<GameObject> Subtree(GameObject root)
		{
			yield return root;
			foreach (Transform c in root.transform.m_children.ToArray())
				foreach (GameObject g in Subtree(c.gameObject)) yield return g;
		}
		internal static void Register(GameObject g) { s_objects.Add(g); }

		// ---- scene loading: Awake and OnEnable wait until the whole scene is built ----
		public static void BeginLoad() { s_loading = true; }
		public static void EndLoad()
		{
			s_loading = false;
			foreach (GameObject g in AllObjects().Where(g => g.activeInHierarchy)) Activate(g);
		}

		// ---- lifecycle ----
		internal static MethodInfo FindMethod(Type type, string name)
		{
			lock (s_methods)
			{
				if (s_methods.TryGetValue((type, name), out MethodInfo m)) return m;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
					if (m != null) break;
				}
				s_methods[(type, name)] = m;
				return m;
			}
		}

		internal static object CallMessage(MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return null;
			object result;
			try
			{
				result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			if (result is IEnumerator routine && m.ReturnType == typeof(IEnumerator)) StartCoroutine(mb, routine);
			return result;
		}

		private static void Activate(GameObject g)
		{
			foreach (Component c in g.m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed && g.activeInHierarchy)
				{
					if (!mb.m_awoken) { mb.m_awoken = true; CallMessage(mb, "Awake"); }
					if (mb.enabled && g.activeInHierarchy) CallMessage(mb, "OnEnable");
				}
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (!s_loading && c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
			{
				mb.m_awoken = true;
				CallMessage(mb, "Awake");
				if (mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnEnable");
			}
		}

		internal static void ActivationChanged(GameObject root, bool nowActive)
		{
			if (s_loading) return;
			foreach (GameObject g in Subtree(root).ToArray())
			{
				if (nowActive)
				{
					if (g.activeInHierarchy) Activate(g);
				}
				else if (g.m_activeSelf || g == root)
				{
					foreach (MonoBehaviour mb in g.m_components.OfType<MonoBehaviour>().ToArray())
					{
						if (mb.enabled && mb.m_awoken) CallMessage(mb, "OnDisable");
						StopAllCoroutines(mb);
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (s_loading || !(b is MonoBehaviour mb) || !b.gameObject.activeInHierarchy) return;
			if (b.enabled)
			{
				if (!mb.m_awoken) { mb.m_awoken = true; CallMessage(mb, "Awake"); }
				CallMessage(mb, "OnEnable");
			}
			else if (mb.m_awoken) CallMessage(mb, "OnDisable");
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject g)
			{
				foreach (GameObject child in Subtree(g).Reverse().ToArray())
				{
					foreach (Component c in child.m_components.ToArray()) DestroyComponent(c, child.activeInHierarchy);
					child.m_destroyed = true;
				}
				g.transform.SetParent(null);
				s_objects.RemoveAll(x => x.m_destroyed);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				DestroyComponent(c, c.gameObject.activeInHierarchy);
				c.gameObject.m_components.Remove(c);
			}
			else obj.m_destroyed = true;
		}

		private static void DestroyComponent(Component c, bool active)
		{
			if (c is MonoBehaviour mb)
			{
				if (active && mb.enabled && mb.m_awoken) CallMessage(mb, "OnDisable");
				if (mb.m_awoken) CallMessage(mb, "OnDestroy");
				StopAllCoroutines(mb);
				CancelInvoke(mb, null);
			}
			c.m_destroyed = true;
		}

		// ---- the frame loop ----
		/// <summary>Runs an action on the main thread at the start of the next frame (used by the service stand-ins).</summary>
		public static void Post(Action action) { s_posted.Enqueue(action); }
		/// <summary>Runs an action after that much simulated time.</summary>
		public static void After(float seconds, Action action) { s_timed.Add((Time.time + seconds, action)); }
		/// <summary>Network calls in flight: the clock waits for them, so simulated time does not outrun the network.</summary>
		private static readonly ManualResetEventSlim s_ioDone = new ManualResetEventSlim(false);
		public static void BeginIO() { Interlocked.Increment(ref s_pendingIO); }
		public static void EndIO(Action onMainThread)
		{
			Post(onMainThread);
			Interlocked.Decrement(ref s_pendingIO);
			s_ioDone.Set();
		}
		public static int IOTimeoutMilliseconds = 10000;

		private static MonoBehaviour[] s_live = new MonoBehaviour[0];

		/// <summary>The awake, enabled behaviours on active objects, taken once a frame.</summary>
		private static MonoBehaviour[] Live()
		{
			return s_objects.Where(g => !g.m_destroyed && g.activeInHierarchy).SelectMany(g => g.m_components.OfType<MonoBehaviour>())
				.Where(mb => mb.enabled && mb.m_awoken && !mb.m_destroyed).ToArray();
		}

		private static void Each(string message)
		{
			foreach (MonoBehaviour mb in s_live)
				if (FindMethod(mb.GetType(), message) != null && !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, message);
		}

		/// <summary>One frame of FrameTime simulated seconds.</summary>
		public static void Step()
		{
			DateTime deadline = DateTime.UtcNow.AddMilliseconds(IOTimeoutMilliseconds);
			while (Volatile.Read(ref s_pendingIO) > 0 && DateTime.UtcNow < deadline)
			{
				s_ioDone.Wait(5);
				s_ioDone.Reset();
			}
			while (s_posted.TryDequeue(out Action a)) Run(a);

			Time.BeginFrame(FrameTime);
			s_live = Live();
			// Fixed steps follow scaled time, as in the engine: none while the time scale is 0.
			s_fixedAccumulator += FrameTime * Time.timeScale;
			while (s_fixedAccumulator >= FixedStep - 1e-6f)
			{
				s_fixedAccumulator -= FixedStep;
				Time.inFixedUpdate = true;
				Time.fixedTime += FixedStep;
				Each("FixedUpdate");
				Time.inFixedUpdate = false;
				ResumeCoroutines(c => c.m_waitingOn is WaitForFixedUpdate);
			}
			// Start runs here after the frame's FixedUpdate steps, so a new behaviour's first
			// FixedUpdate can come before its Start; Unity calls Start before any FixedUpdate.
			foreach (MonoBehaviour mb in s_live.Where(m => !m.m_started))
			{
				mb.m_started = true;
				CallMessage(mb, "Start");
			}
			Each("Update");
			PackageUpdate?.Invoke();
			ResumeCoroutines(c => c.m_waitingOn == null || c.m_waitingOn is WaitForSeconds || c.m_waitingOn is WaitForSecondsRealtime
				|| c.m_waitingOn is CustomYieldInstruction || c.m_waitingOn is Coroutine || c.m_waitingOn is AsyncOperation);
			foreach (InvokeEntry e in s_invokes.Where(e => e.at <= Time.time + 1e-5f).ToArray())
			{
				if (e.repeat > 0f) e.at += e.repeat; else s_invokes.Remove(e);
				if (!e.target.m_destroyed) CallMessage(e.target, e.method);
			}
			foreach (var t in s_timed.Where(t => t.at <= Time.time + 1e-5f).ToArray())
			{
				s_timed.Remove(t);
				Run(t.action);
			}
			Each("LateUpdate");
			GUI.Labels.Clear();
			// OnGUI is called once per frame here, while Unity may call it several times a frame,
			// once per GUI event.
			Each("OnGUI");
			ResumeCoroutines(c => c.m_waitingOn is WaitForEndOfFrame);
		}

		private static void Run(Action a)
		{
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		public static void Run(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end - 1e-4f) Step();
		}

		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float end = Time.time + maxSeconds;
			while (!condition())
			{
				if (Time.time >= end) return false;
				Step();
			}
			return true;
		}

		public static void Quit()
		{
			foreach (MonoBehaviour mb in AllObjects().SelectMany(g => g.m_components.OfType<MonoBehaviour>()).ToArray())
				CallMessage(mb, "OnApplicationQuit");
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_owner = owner };
			c.m_stack.Push(routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c.m_done = true;
				return c;
			}
			s_coroutines.Add(c);
			Advance(c);
			return c;
		}

		private static bool Ready(Coroutine c)
		{
			switch (c.m_waitingOn)
			{
				case WaitForSeconds _: case WaitForSecondsRealtime _: return Time.time >= c.m_resumeAt - 1e-5f;
				case CustomYieldInstruction y: return !y.keepWaiting;
				case Coroutine inner: return inner.m_done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		private static void ResumeCoroutines(Func<Coroutine, bool> kind)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done || !kind(c) || !Ready(c)) continue;
				Advance(c);
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		private static void Advance(Coroutine c)
		{
			while (c.m_stack.Count > 0)
			{
				if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; return; }
				IEnumerator top = c.m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.m_done = true; return; }
				if (!more) { c.m_stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.m_stack.Push(nested); continue; }
				c.m_waitingOn = y;
				if (y is WaitForSeconds w) c.m_resumeAt = Time.time + w.m_seconds;
				// WaitForSecondsRealtime is measured on Time.time, like WaitForSeconds, whereas
				// Unity waits it out in real time regardless of the time scale.
				if (y is WaitForSecondsRealtime wr) c.m_resumeAt = Time.time + wr.waitTime;
				return;
			}
			c.m_done = true;
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null) routine.m_done = true;
		}
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == owner && c.m_stack.Contains(routine))) c.m_done = true;
		}
		internal static void StopCoroutine(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == owner && c.m_stack.Last().GetType().Name.Contains("<" + methodName + ">"))) c.m_done = true;
		}
		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_coroutines.Where(c => ReferenceEquals(c.m_owner, owner))) c.m_done = true;
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
		{
			s_invokes.Add(new InvokeEntry { target = target, method = method, at = Time.time + Math.Max(time, 0f), repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			s_invokes.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
		}
		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return s_invokes.Any(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
		}

		// ---- Instantiate: clone a hierarchy, remapping references that point inside it ----
		internal static Object Clone(Object original, Transform parent)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			bool wasLoading = s_loading;
			s_loading = true;
			GameObject copy = CloneTree(source, parent, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map.ToArray())
				if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
				else if (kv.Key is Transform t) CopyTransform(t, (Transform)kv.Value);
			s_loading = wasLoading;
			if (!s_loading && copy.activeInHierarchy) foreach (GameObject g in Subtree(copy).Where(g => g.activeInHierarchy).ToArray()) Activate(g);
			return original is GameObject ? copy : map[original];
		}

		private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			g.m_activeSelf = source.m_activeSelf;
			map[source] = g;
			map[source.transform] = g.transform;
			g.transform.SetParent(parent, false);
			foreach (Component c in source.m_components.Where(c => !(c is Transform)))
			{
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.m_gameObject = g;
				g.m_components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.m_children.ToArray()) CloneTree(child.gameObject, g.transform, map);
			return g;
		}

		private static void CopyTransform(Transform from, Transform to)
		{
			to.localPosition = from.localPosition; to.localScale = from.localScale; to.localRotation = from.localRotation;
			if (from is RectTransform rf && to is RectTransform rt)
			{
				rt.sizeDelta = rf.sizeDelta; rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax; rt.pivot = rf.pivot;
			}
		}

		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool engineType;
			for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				engineType = t.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					bool serialized = (engineType && !f.IsNotSerialized) || (f.IsPublic && !f.IsNotSerialized) || f.GetCustomAttribute<SerializeField>() != null;
					if (!serialized || f.Name == "m_awoken" || f.Name == "m_started" || f.Name == "m_destroyed") continue;
					f.SetValue(to, Remap(f.GetValue(from), map, engineType));
				}
			}
		}

		/// <summary>Hook for engine types whose state needs more than a field copy.</summary>
		public interface ICloneRemap { object Remap(Func<object, object> remap); }

		private static object Remap(object value, Dictionary<Object, Object> map, bool engineType)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object m) ? m : o;
				case string _: return value;
				case Delegate _: return engineType ? value : null;
				case ICloneRemap r: return r.Remap(v => Remap(v, map, engineType));
				case Array a:
					Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map, engineType), i);
					return na;
				case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					IList nl = (IList)Activator.CreateInstance(value.GetType());
					foreach (object x in l) nl.Add(Remap(x, map, engineType));
					return nl;
				// Any other reference, such as an instance of a plain serializable class, ends up
				// shared by original and copy; Unity's Instantiate gives the copy its own instance
				// of a serializable class.
				default: return value;
			}
		}
	}
}
