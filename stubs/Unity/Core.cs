// Stand-in for the Unity engine's core services: Time, Application, SystemInfo, PlayerPrefs (a file
// per device), Resources (files under the game's data folder), Debug, Screen, GUI, Mathf, Random,
// yield instructions and the value types the game uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Time
	{
		private static float s_deltaTime;
		internal static bool inFixedUpdate;
		public static float time { get; private set; }
		/// <summary>
		/// unscaledTime, realtimeSinceStartup and timeSinceLevelLoad all return the simulated time.
		/// In Unity these follow their own clocks.
		/// </summary>
		public static float unscaledTime { get { return time; } }
		public static float realtimeSinceStartup { get { return time; } }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float fixedTime { get; internal set; }
		public static int frameCount { get; private set; }
		/// <summary>
		/// timeScale is stored but never used. BeginFrame adds the raw dt, so time and deltaTime do
		/// not scale as they do in Unity.
		/// </summary>
		public static float timeScale = 1f;
		public static float fixedDeltaTime = Engine.FixedStep;
		public static float deltaTime { get { return inFixedUpdate ? fixedDeltaTime : s_deltaTime; } }
		public static float unscaledDeltaTime { get { return s_deltaTime; } }
		/// <summary>
		/// This is the last frame's delta with no smoothing.
		/// </summary>
		public static float smoothDeltaTime { get { return s_deltaTime; } }
		internal static void BeginFrame(float dt) { s_deltaTime = dt; time += dt; frameCount++; }
		internal static void Reset() { time = 0f; fixedTime = 0f; frameCount = 0; s_deltaTime = 0f; timeScale = 1f; }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }
	public enum SystemLanguage { English, Unknown }

	public static class Application
	{
		public static string identifier = "com.example.ludoparty";
		public static string version = "1.0.0";
		public static string unityVersion = "2017.4.0f1";
		public static string productName = "Ludo Party";
		public static RuntimePlatform platform = RuntimePlatform.Android;
		/// <summary>
		/// isEditor and isMobilePlatform are fixed and do not follow the platform field.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static int targetFrameRate = 30;
		public static string persistentDataPath { get { return Settings.DeviceFolder; } }
		public static readonly List<string> OpenedURLs = new List<string>();
		public static void OpenURL(string url)
		{
			// Records and prints the URL instead of opening it.
			OpenedURLs.Add(url);
			Console.WriteLine("[open url] " + url);
		}
		public static void Quit() { Engine.Quit(); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Derived from the device name, so each simulated device keeps a stable identifier.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "android-" + Settings.DeviceName; } }
		public static string deviceName { get { return Settings.DeviceName; } }
		public static string deviceModel = "StandIn Phone";
		public static string operatingSystem = "Android OS 8.0 (stand-in)";
	}

	public static class PlayerPrefs
	{
		private static string s_loadedFor;
		private static Dictionary<string, string> s_values = new Dictionary<string, string>();
		private static string FilePath { get { return Path.Combine(Settings.DeviceFolder, "playerprefs.json"); } }

		private static Dictionary<string, string> Values
		{
			get
			{
				// Reloads whenever the device folder changes. Switching devices therefore switches
				// to that device's own prefs file.
				if (s_loadedFor != FilePath)
				{
					s_loadedFor = FilePath;
					s_values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				}
				return s_values;
			}
		}

		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		/// <summary>
		/// Every value is stored as a string, so types are not kept apart. A key set with
		/// SetString("5") reads back as 5 here. A non-number makes int.Parse throw, where Unity
		/// returns the default for a key of another type.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out string v) ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		/// <summary>
		/// Each change writes the file at once, rather than waiting for Save or quit as Unity does.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static void SetFloat(string key, float value) { SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
	}

	public static class Resources
	{
		/// <summary>Placeholder art and sound are made by whoever registers a factory for their type (the host).</summary>
		public static readonly Dictionary<Type, Func<string, Object>> Placeholders = new Dictionary<Type, Func<string, Object>>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return Load(path, typeof(TextAsset)); }
		public static Object Load(string path, Type type)
		{
			// Text assets are read from the first file named path.* under the resources folder. A
			// missing folder or file gives null. Load(path) without a type also gives a TextAsset,
			// not whatever asset Unity would find.
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				string dir = Path.GetDirectoryName(Path.Combine(Settings.ResourcesFolder, path));
				string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
				return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			}
			// Other types come only from a factory registered in Placeholders. With none
			// registered the result is null.
			return Placeholders.TryGetValue(type, out Func<string, Object> make) ? make(path) : null;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static bool isDebugBuild = true;
		/// <summary>Where log lines go; standard error by default, so the host's screen output stays readable.</summary>
		public static Action<LogType, string> Sink = (type, text) => Console.Error.WriteLine("[" + type + "] " + text);
		public static void Log(object message) { Sink(LogType.Log, message?.ToString()); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Sink(LogType.Warning, message?.ToString()); }
		public static void LogError(object message) { Sink(LogType.Error, message?.ToString()); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception e) { Sink(LogType.Exception, e?.ToString()); }
		public static void Assert(bool condition, object message = null) { if (!condition) Sink(LogType.Assert, message?.ToString()); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed portrait size that nothing here changes.
		/// </summary>
		public static int width = 1080;
		public static int height = 1920;
		public static float dpi = 420f;
		public static bool fullScreen = true;
		public static int sleepTimeout;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState { public Color textColor; }
	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		/// <summary>What OnGUI drew this frame, for the host's screen print.</summary>
		public static readonly List<string> Labels = new List<string>();
		/// <summary>
		/// Only the text is recorded. Position and style are ignored and nothing is drawn.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style = null) { Labels.Add(text); }
		public static void Label(Rect position, string text) { Labels.Add(text); }
	}

	public static class Random
	{
		/// <summary>
		/// Backed by System.Random, so a seeded sequence does not match Unity's for the same seed.
		/// </summary>
		private static System.Random s_rng = new System.Random();
		public static int Range(int min, int max) { return max <= min ? min : s_rng.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)s_rng.NextDouble() * (max - min); }
		public static float value { get { return (float)s_rng.NextDouble(); } }
		public static void InitState(int seed) { s_rng = new System.Random(seed); }
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Epsilon = float.Epsilon;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
		public static float InverseLerp(float a, float b, float v) { return a == b ? 0f : Clamp01((v - a) / (b - a)); }
		public static float MoveTowards(float c, float target, float d) { return Math.Abs(target - c) <= d ? target : c + Math.Sign(target - c) * d; }
		public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
		public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Repeat(float t, float length) { return Clamp(t - Floor(t / length) * length, 0f, length); }
		public static float PingPong(float t, float length) { t = Repeat(t, length * 2f); return length - Abs(t - length); }
		public static bool Approximately(float a, float b) { return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1.1e-44f); }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 one { get { return new Vector2(1, 1); } }
		public static Vector2 up { get { return new Vector2(0, 1); } }
		public static Vector2 right { get { return new Vector2(1, 0); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		/// <summary>
		/// Exact comparison, where Unity's Vector2 equality allows a small tolerance.
		/// </summary>
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
		public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
		public override bool Equals(object o) { return o is Vector2 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2; }
		public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 down { get { return new Vector3(0, -1, 0); } }
		public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return a * d; }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 MoveTowards(Vector3 c, Vector3 target, float d) { Vector3 diff = target - c; float m = diff.magnitude; return m <= d || m == 0f ? target : c + diff / m * d; }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public override bool Equals(object o) { return o is Vector3 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2; }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
	}

	public struct Vector4
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	/// <summary>
	/// No rotation math is done. Euler only remembers its angles and sets w to 1, and eulerAngles
	/// returns them unchanged, without the 0–360 wrapping Unity applies.
	/// </summary>
	public struct Quaternion
	{
		public float x, y, z, w;
		private Vector3 m_euler;
		public static Quaternion identity { get { return new Quaternion { w = 1f }; } }
		public Vector3 eulerAngles { get { return m_euler; } set { m_euler = value; } }
		public static Quaternion Euler(Vector3 e) { return new Quaternion { w = 1f, m_euler = e }; }
		public static Quaternion Euler(float x, float y, float z) { return Euler(new Vector3(x, y, z)); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color clear { get { return new Color(0, 0, 0, 0); } }
		public static Color red { get { return new Color(1, 0, 0, 1); } }
		public static Color green { get { return new Color(0, 1, 0, 1); } }
		public static Color blue { get { return new Color(0, 0, 1, 1); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
		public static Color grey { get { return gray; } }
		public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
		/// <summary>
		/// Exact component comparison, where Unity's Color equality is approximate.
		/// </summary>
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
		public override bool Equals(object o) { return o is Color c && c == this; }
		public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode(); }
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		/// <summary>
		/// Components are neither clamped to 0..1 nor rounded before the cast, unlike Unity.
		/// </summary>
		public static implicit operator Color32(Color c) { return new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255)); }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Vector2 size { get { return new Vector2(width, height); } }
		public Vector2 center { get { return new Vector2(x + width / 2, y + height / 2); } }
	}

	// ---- yield instructions ----
	public class YieldInstruction {}
	public sealed class WaitForSeconds : YieldInstruction { internal float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime;
		private readonly float m_until;
		/// <summary>
		/// The end time is fixed at construction from the simulated clock. Changing waitTime
		/// afterwards has no effect.
		/// </summary>
		public WaitForSecondsRealtime(float time) { waitTime = time; m_until = Time.time + time; }
		public override bool keepWaiting { get { return Time.time < m_until; } }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction {}
	public sealed class WaitForFixedUpdate : YieldInstruction {}
	public abstract class CustomYieldInstruction : System.Collections.IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() {}
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;
		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return m_predicate(); } }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; set; }
		/// <summary>
		/// Progress jumps from 0 to 1 with nothing in between.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Backed by Newtonsoft rather than Unity's serializer. Public properties and dictionaries
		/// are also written and read here, where Unity's JsonUtility handles only serializable
		/// fields.
		/// </summary>
		private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver { IgnoreSerializableAttribute = true }
		};
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, s_settings); }
		public static string ToJson(object obj, bool pretty = false) { return JsonConvert.SerializeObject(obj, pretty ? Formatting.Indented : Formatting.None, s_settings); }
		public static void FromJsonOverwrite(string json, object target) { JsonConvert.PopulateObject(json, target, s_settings); }
	}
}
