// Stand-in for the device's input and vibration (Input, KeyCode, Handheld): the host presses keys, and
// vibrations are counted.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		private static readonly Dictionary<KeyCode, int> s_DownInFrame = new Dictionary<KeyCode, int>();

		static Input() { StandIn.Engine.Resetting += s_DownInFrame.Clear; }

		/// <summary>True during the frame after the host pressed that key.</summary>
		public static bool GetKeyDown(KeyCode key) { return s_DownInFrame.TryGetValue(key, out int frame) && frame == Time.frameCount; }

		/// <summary>The host's key press (the back key is Escape): GetKeyDown is true for the next frame.</summary>
		public static void SimulateKeyDown(KeyCode key) { s_DownInFrame[key] = Time.frameCount + 1; }
	}

	public static class Handheld
	{
		/// <summary>How many times the game has vibrated the device.</summary>
		public static int VibrateCount;
		public static void Vibrate() { VibrateCount++; }
	}
}
