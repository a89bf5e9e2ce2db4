// Stand-in for the Spine runtime (Spine, Spine.Unity): SkeletonGraphic and its AnimationState. Every
// animation is a blank placeholder that lasts one second (scaled by TimeScale) on the simulated clock.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
	public class TrackEntry
	{
		internal bool m_Loop, m_Done;
		internal float m_Time, m_NextComplete = AnimationState.PlaceholderDuration;
		/// <summary>Fires when the animation reaches its end; a looping entry fires it at the end of every loop.</summary>
		public event AnimationState.TrackEntryDelegate Complete;
		internal void OnComplete() { Complete?.Invoke(this); }
	}

	public class AnimationState
	{
		internal const float PlaceholderDuration = 1f;
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public float TimeScale = 1f;
		private readonly Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = new TrackEntry { m_Loop = loop };
			m_Tracks[trackIndex] = entry;
			return entry;
		}

		public void SetEmptyAnimations(float mixDuration) { m_Tracks.Clear(); }

		internal void Update(float delta)
		{
			foreach (KeyValuePair<int, TrackEntry> track in m_Tracks.ToArray())
			{
				TrackEntry e = track.Value;
				if (e.m_Done) continue;
				e.m_Time += delta * TimeScale;
				// An entry replaced on its track (by a Complete handler too) fires nothing more.
				while (!e.m_Done && e.m_Time >= e.m_NextComplete - 1e-5f && m_Tracks.TryGetValue(track.Key, out TrackEntry current) && current == e)
				{
					e.m_NextComplete += PlaceholderDuration;
					e.m_Done = !e.m_Loop;
					e.OnComplete();
				}
			}
		}
	}
}

namespace Spine.Unity
{
	public class SkeletonDataAsset : UnityEngine.Object {}

	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized] private AnimationState m_State;
		/// <summary>Null until Initialize (which Awake calls).</summary>
		public AnimationState AnimationState { get { return m_State; } }

		/// <summary>Builds the state for the current asset; keeps an existing one unless overwrite is set.</summary>
		public void Initialize(bool overwrite)
		{
			if (m_State == null || overwrite) m_State = new AnimationState();
		}

		private void Awake() { Initialize(false); }
		// Animations advance only while the graphic is active and enabled, as they do in Unity.
		private void Update() { m_State?.Update(Time.deltaTime); }
	}
}
