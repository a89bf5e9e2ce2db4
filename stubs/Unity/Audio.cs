// Stand-in for Unity's audio (AudioSource, AudioClip): nothing is heard; a clip has a length, and a source's
// isPlaying and time follow the simulated clock.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }
		/// <summary>A silent placeholder clip of lengthSamples / frequency seconds.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		private float m_StartedAt = -1f;

		private float Elapsed { get { return Time.time - m_StartedAt; } }
		public bool isPlaying { get { return m_StartedAt >= 0f && clip != null && isActiveAndEnabled && (loop || Elapsed < clip.length); } }
		/// <summary>The playback position in the clip, in seconds.</summary>
		public float time { get { return !isPlaying ? 0f : clip.length > 0f ? Elapsed % clip.length : 0f; } }

		public void Play() { m_StartedAt = isActiveAndEnabled ? Time.time : -1f; }
		public void Stop() { m_StartedAt = -1f; }
	}
}
