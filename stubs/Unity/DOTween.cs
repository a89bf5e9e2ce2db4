// Stand-in for DOTween (DG.Tweening) with its UI module and DOTween Pro's DOTweenAnimation: tweens and
// sequences that run on the engine's simulated clock, and the callbacks the screens wait for.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public enum Ease { Linear, OutQuad }

	/// <summary>
	/// A tween plays as soon as it is made (OutQuad unless set). Playing forward it fires onComplete at its end and
	/// is then killed (a DOTweenAnimation's tween is not); playing backward it fires onRewind at its start.
	/// Rewinding a tween that is not at its start (Restart does) also fires onRewind.
	/// </summary>
	public abstract class Tween
	{
		public TweenCallback onComplete;
		internal TweenCallback onRewind;
		internal object m_Target;
		internal float m_Duration, m_Delay, m_DelayLeft, m_Position;
		internal Ease m_Ease = Ease.OutQuad;
		internal bool m_Backwards, m_Playing = true, m_Killed, m_AutoKill = true;
		internal Sequence m_Parent;

		internal Tween(float duration) { m_Duration = Math.Max(0f, duration); DOTween.Add(this); }

		public bool IsPlaying() { return m_Playing && !m_Killed; }

		/// <summary>Jumps to the end and fires onComplete.</summary>
		public void Complete()
		{
			if (m_Killed || (!m_Playing && !m_Backwards && m_Position >= m_Duration)) return;
			m_Position = m_Duration;
			m_Backwards = false;
			Apply();
			Finish();
		}

		internal void Kill()
		{
			m_Killed = true;
			if (this is Sequence s) foreach (Tween t in s.m_Items.Select(i => i.tween)) t.m_Killed = true;
		}

		internal void Restart()
		{
			if (m_Killed) return;
			if (m_Position > 0f) { m_Position = 0f; Apply(); Call(onRewind); }
			m_Backwards = false;
			m_DelayLeft = m_Delay;
			m_Playing = true;
		}

		internal void PlayBackwards()
		{
			if (m_Killed || (m_Position <= 0f && !m_Playing)) return;
			m_Backwards = true;
			m_Playing = true;
		}

		internal void Step(float delta)
		{
			if (!m_Playing || m_Killed || m_Parent != null) return;
			if (!m_Backwards && m_DelayLeft > 0f)
			{
				m_DelayLeft -= delta;
				if (m_DelayLeft > 0f) return;
				delta = -m_DelayLeft;
				m_DelayLeft = 0f;
			}
			m_Position = m_Position + (m_Backwards ? -delta : delta);
			m_Position = m_Position < 1e-5f ? 0f : m_Position > m_Duration - 1e-5f ? m_Duration : m_Position;
			Apply();
			if (!m_Backwards && m_Position >= m_Duration) Finish();
			else if (m_Backwards && m_Position <= 0f) { m_Playing = false; Call(onRewind); }
		}

		private void Finish()
		{
			m_Playing = false;
			Call(onComplete);
			if (m_AutoKill) Kill();
		}

		internal static void Call(TweenCallback callback)
		{
			try { callback?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
		}

		internal void Apply()
		{
			float t = m_Duration > 0f ? m_Position / m_Duration : 1f;
			Render(m_Ease == Ease.Linear ? t : t * (2f - t));
		}

		internal abstract void Render(float eased);
	}

	public class Tweener : Tween
	{
		private readonly Action<float> m_Render;
		internal Tweener(object target, float duration, Action<float> render) : base(duration) { m_Target = target; m_Render = render; }
		internal override void Render(float eased) { m_Render(eased); }
	}

	/// <summary>Appended tweens play one after another under the sequence's control; each fires its own
	/// onComplete when the sequence passes its end.</summary>
	public sealed class Sequence : Tween
	{
		internal readonly List<(float at, Tween tween)> m_Items = new List<(float, Tween)>();
		private float m_Time;
		internal Sequence() : base(0f) { m_Ease = Ease.Linear; }

		public Sequence Append(Tween t)
		{
			t.m_Parent = this;
			m_Items.Add((m_Duration, t));
			m_Duration += t.m_Delay + t.m_Duration;
			return this;
		}

		internal override void Render(float eased)
		{
			float time = eased * m_Duration, last = m_Time;
			m_Time = time;
			foreach ((float at, Tween tween) in m_Items.ToArray())
			{
				float end = at + tween.m_Delay + tween.m_Duration;
				tween.m_Position = Mathf.Clamp(time - at - tween.m_Delay, 0f, tween.m_Duration);
				tween.Apply();
				if (last < end && time >= end) Call(tween.onComplete);
			}
		}
	}

	public static class DOTween
	{
		private static readonly List<Tween> s_Tweens = new List<Tween>();

		static DOTween()
		{
			Engine.PackageUpdate += Update;
			Engine.Resetting += s_Tweens.Clear;
		}

		internal static void Add(Tween t) { s_Tweens.Add(t); }

		public static Sequence Sequence() { return new Sequence(); }

		internal static void Kill(object target)
		{
			foreach (Tween t in s_Tweens.Where(t => ReferenceEquals(t.m_Target, target)).ToArray()) t.Kill();
		}

		private static void Update()
		{
			foreach (Tween t in s_Tweens.ToArray()) t.Step(Time.deltaTime);
			s_Tweens.RemoveAll(t => t.m_Killed);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_Ease = ease; return t; }
		/// <summary>Replaces the tween's onComplete.</summary>
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		/// <summary>Replaces the tween's onRewind.</summary>
		public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { t.onRewind = action; return t; }
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween { if (!t.m_Killed) t.m_Playing = true; return t; }
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = target.localScale;
			return new Tweener(target, duration, k => target.localScale = Vector3.LerpUnclamped(from, endValue, k));
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			Vector3 from = target.localPosition;
			return new Tweener(target, duration, k => target.localPosition = Vector3.LerpUnclamped(from, endValue, k));
		}

		/// <summary>Kills the tweens whose target is this component.</summary>
		public static void DOKill(this Component target) { DOTween.Kill(target); }
	}

	public static class DOTweenModuleUI
	{
		public static Tweener DOFade(this Image target, float endValue, float duration)
		{
			float from = target.color.a;
			return new Tweener(target, duration, k => target.color = new Color(target.color.r, target.color.g, target.color.b, Mathf.LerpUnclamped(from, endValue, k)));
		}
	}

	/// <summary>
	/// The inspector-configured animation component. Its tween (made on first use, never killed on completion,
	/// so it can be played back after completing) is a placeholder of the set duration and delay that animates
	/// nothing; the scene gives it the id the screens address it by. With autoPlay it plays forward at Start
	/// unless the game has used it before.
	/// </summary>
	public class DOTweenAnimation : MonoBehaviour
	{
		public string id = "";
		public float duration = 1f;
		public float delay;
		public bool autoPlay = true;
		[NonSerialized] private Tween m_Tween;

		public Tween tween
		{
			get
			{
				if (m_Tween == null) m_Tween = new Tweener(gameObject, duration, k => {}) { m_Delay = delay, m_Playing = false, m_AutoKill = false };
				return m_Tween;
			}
		}

		private void Start() { if (autoPlay && m_Tween == null) tween.Restart(); }

		public void DORestart(bool fromHere = false) { tween.Restart(); }
		public void DOPlayBackwards() { tween.PlayBackwards(); }
		/// <summary>The ById forms act on the animations of this GameObject that have that id.</summary>
		public void DORestartById(string id) { foreach (DOTweenAnimation a in WithId(id)) a.tween.Restart(); }
		public void DOPlayBackwardsById(string id) { foreach (DOTweenAnimation a in WithId(id)) a.tween.PlayBackwards(); }

		private IEnumerable<DOTweenAnimation> WithId(string id) { return GetComponents<DOTweenAnimation>().Where(a => a.id == id); }
	}
}
