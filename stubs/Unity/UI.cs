// Stand-in for Unity's UI package (UnityEngine.UI: graphics, buttons, toggles, sliders, layout), UnityEvents
// and the sprite and texture types: the state the game sets, and the events a tap fires.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// Listeners are either code delegates or persistent ones (a target object and a method name, as the
	/// inspector binds them); persistent ones follow their target and object argument into an Instantiate clone.
	/// </summary>
	public class UnityEventBase : Engine.ICloneRemap
	{
		protected readonly List<Delegate> m_calls = new List<Delegate>();
		protected readonly List<(Object target, string method, object arg)> m_persistent = new List<(Object, string, object)>();

		public void AddPersistentListener(Object target, string method, object arg = null) { m_persistent.Add((target, method, arg)); }
		public int GetPersistentEventCount() { return m_persistent.Count; }
		public string GetPersistentMethodName(int index) { return m_persistent[index].method; }
		public Object GetPersistentTarget(int index) { return m_persistent[index].target; }
		public object GetPersistentArgument(int index) { return m_persistent[index].arg; }
		public void RemoveAllListeners() { m_calls.Clear(); }

		protected void InvokeAll(object[] args)
		{
			foreach ((Object target, string method, object arg) p in m_persistent.ToArray())
			{
				if (p.target is MonoBehaviour mb) Engine.CallMessage(mb, p.method, p.arg ?? (args.Length > 0 ? args[0] : null));
				else if (p.target is GameObject g) g.SendMessage(p.method, p.arg);
			}
			foreach (Delegate d in m_calls.ToArray()) d.DynamicInvoke(args);
		}

		public object Remap(Func<object, object> remap)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
			foreach ((Object target, string method, object arg) p in m_persistent) copy.m_persistent.Add(((Object)remap(p.target), p.method, remap(p.arg)));
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction call) { m_calls.Remove(call); }
		public void Invoke() { InvokeAll(new object[0]); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_calls.Remove(call); }
		public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
	}
}

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width = 128;
		public int height = 128;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, name = texture?.name };
		}
	}
}

namespace UnityEngine.UI
{
	public class UIBehaviour : MonoBehaviour {}

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class MaskableGraphic : Graphic {}

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Sprite overrideSprite;
		public float fillAmount = 1f;
		public Type type;
		public bool preserveAspect;
		public void SetNativeSize() {}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public bool IsInteractable() { return interactable && enabled; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>What a tap does: nothing on a disabled, non-interactable or hidden button.</summary>
		public bool Tap()
		{
			if (!IsInteractable() || !gameObject.activeInHierarchy) return false;
			onClick.Invoke();
			return true;
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> {}
		public ToggleEvent onValueChanged = new ToggleEvent();
		private bool m_IsOn;

		/// <summary>Setting a different value fires onValueChanged; setting the same value does nothing.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}

		/// <summary>What a tap does: flips isOn; nothing on a non-interactable or hidden toggle.</summary>
		public bool Tap()
		{
			if (!IsInteractable() || !gameObject.activeInHierarchy) return false;
			isOn = !isOn;
			return true;
		}
	}

	public class Slider : Selectable
	{
		private float m_Value;
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}

	public class HorizontalLayoutGroup : UIBehaviour
	{
		public bool childControlWidth, childForceExpandWidth;
	}

	public static class LayoutRebuilder
	{
		/// <summary>Nothing is laid out here: sizes and positions stay as the scene set them.</summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {}
	}
}
