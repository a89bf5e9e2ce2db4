// Stand-in for the Photon client core (ExitGames.Client.Photon): Hashtable, status and debug codes, EventData,
// OperationResponse, Protocol, custom type registration, and the typed encoding the values travel in to the stand-in server.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's Hashtable: the indexer answers null for a missing key.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { return TryGetValue(key, out object v) ? v : null; }
			set { base[key] = value; }
		}
	}

	public enum StatusCode { Connect, Disconnect, ExceptionOnConnect, TimeoutDisconnect, DisconnectByServerLogic, DisconnectByServerUserLimit, SendError, DisconnectByServerTimeout }

	public enum DebugLevel { ERROR, WARNING, INFO, ALL }

	/// <summary>Kept for the constructor's signature; the stand-in always talks over one WebSocket.</summary>
	public enum ConnectionProtocol { Udp }

	public class EventData
	{
		public byte Code;
		public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
		public object this[byte key] { get { return Parameters.TryGetValue(key, out object v) ? v : null; } }
	}

	public class OperationResponse
	{
		public byte OperationCode;
		public short ReturnCode;
		public string DebugMessage;
		internal JObject Raw;
		public override string ToString() { return "OperationResponse " + OperationCode + ": ReturnCode: " + ReturnCode + " (" + DebugMessage + ")"; }
	}

	public delegate byte[] SerializeMethod(object customObject);
	public delegate object DeserializeMethod(byte[] serializedCustomObject);

	public static class PhotonPeer
	{
		/// <summary>Values of that type travel as the bytes serializeMethod makes; false if the type or code is taken.</summary>
		public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
		{
			return WireCodec.Register(customType, code, serializeMethod, constructor);
		}
	}

	/// <summary>Big-endian helpers for custom type serializers.</summary>
	public static class Protocol
	{
		public static void Serialize(short value, byte[] target, ref int targetOffset)
		{
			target[targetOffset++] = (byte)(value >> 8);
			target[targetOffset++] = (byte)value;
		}

		public static void Deserialize(out short value, byte[] source, ref int offset)
		{
			value = (short)((source[offset] << 8) | source[offset + 1]);
			offset += 2;
		}
	}

	/// <summary>
	/// A value on the wire is {"t": type, "v": value}: t is byte, bool, short, int, long, float, double, string, hash
	/// (v: [[key, value], ...], each typed), object (only inside arrays), cN (custom type code N, v: base64 of its bytes)
	/// or any of these followed by [] (v: the elements, typed only when the element type is object). Enums go as
	/// their underlying type. null is JSON null.
	/// </summary>
	internal static class WireCodec
	{
		private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>
		{
			{ "byte", typeof(byte) }, { "bool", typeof(bool) }, { "short", typeof(short) }, { "int", typeof(int) }, { "long", typeof(long) },
			{ "float", typeof(float) }, { "double", typeof(double) }, { "string", typeof(string) }, { "object", typeof(object) }, { "hash", typeof(Hashtable) },
		};
		private static readonly Dictionary<Type, (byte code, SerializeMethod write, DeserializeMethod read)> s_custom = new Dictionary<Type, (byte, SerializeMethod, DeserializeMethod)>();

		internal static bool Register(Type type, byte code, SerializeMethod write, DeserializeMethod read)
		{
			lock (s_types)
			{
				if (s_custom.ContainsKey(type) || s_types.ContainsKey("c" + code)) return false;
				s_custom[type] = (code, write, read);
				s_types["c" + code] = type;
				return true;
			}
		}

		private static string Tag(Type t)
		{
			if (t.IsEnum) t = Enum.GetUnderlyingType(t);
			if (t.IsArray) return Tag(t.GetElementType()) + "[]";
			lock (s_types)
			{
				if (s_custom.TryGetValue(t, out var c)) return "c" + c.code;
				foreach (KeyValuePair<string, Type> kv in s_types) if (kv.Value == t) return kv.Key;
			}
			throw new ArgumentException("Photon cannot serialize a value of type " + t);
		}

		private static Type TypeOf(string tag)
		{
			if (tag.EndsWith("[]")) return TypeOf(tag.Substring(0, tag.Length - 2)).MakeArrayType();
			lock (s_types) if (s_types.TryGetValue(tag, out Type t)) return t;
			throw new ArgumentException("Photon cannot deserialize type '" + tag + "' (a custom type not registered?)");
		}

		internal static JToken Encode(object v)
		{
			return v == null ? JValue.CreateNull() : new JObject { ["t"] = Tag(v.GetType()), ["v"] = Raw(v, v.GetType()) };
		}

		private static JToken Raw(object v, Type t)
		{
			if (v == null) return JValue.CreateNull();
			if (t == typeof(object)) return Encode(v);
			if (v is Hashtable h) return new JArray(h.Select(kv => new JArray(Encode(kv.Key), Encode(kv.Value))));
			if (t.IsArray) return new JArray(((Array)v).Cast<object>().Select(e => Raw(e, t.GetElementType())));
			if (t.IsEnum) return new JValue(Convert.ChangeType(v, Enum.GetUnderlyingType(t)));
			(byte code, SerializeMethod write, DeserializeMethod read) c;
			lock (s_types) if (s_custom.TryGetValue(t, out c)) return Convert.ToBase64String(c.write(v));
			return new JValue(v);
		}

		internal static object Decode(JToken token)
		{
			return token == null || token.Type == JTokenType.Null ? null : FromRaw(token["v"], TypeOf((string)token["t"]));
		}

		private static object FromRaw(JToken raw, Type t)
		{
			if (raw == null || raw.Type == JTokenType.Null) return null;
			if (t == typeof(object)) return Decode(raw);
			if (t == typeof(Hashtable))
			{
				Hashtable h = new Hashtable();
				foreach (JArray pair in raw) h[Decode(pair[0])] = Decode(pair[1]);
				return h;
			}
			if (t.IsArray)
			{
				JArray items = (JArray)raw;
				Array a = Array.CreateInstance(t.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) a.SetValue(FromRaw(items[i], t.GetElementType()), i);
				return a;
			}
			(byte code, SerializeMethod write, DeserializeMethod read) c;
			lock (s_types) if (s_custom.TryGetValue(t, out c)) return c.read(Convert.FromBase64String((string)raw));
			return raw.ToObject(t);
		}
	}
}
