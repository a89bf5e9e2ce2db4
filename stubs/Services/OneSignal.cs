// Stand-in for the OneSignal Unity SDK (2.x style): the device registers with the stand-in server for a
// player id, posts notifications through it, and polls it for the ones sent to this device.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using StandIn.Services;
using UnityEngine.StandIn;

public class OSNotificationPayload
{
	/// <summary>The "en" text of the notification's contents.</summary>
	public string body;
	/// <summary>The posted "data" (plus "title", the "en" heading), as plain objects; null when there is none.</summary>
	public Dictionary<string, object> additionalData;
}

public class OSNotification
{
	public OSNotificationPayload payload;
	public bool isAppInFocus;
}

public class OSNotificationOpenedResult
{
	public OSNotification notification;
}

public static class OneSignal
{
	public enum LOG_LEVEL { NONE, ERROR, VERBOSE }
	public enum OSInFocusDisplayOption { None }

	public delegate void NotificationReceived(OSNotification notification);
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);
	public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
	public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

	/// <summary>How often, in simulated seconds, the device asks the server for notifications sent to it.</summary>
	private const float PollInterval = 2f;

	private static LOG_LEVEL s_logLevel = LOG_LEVEL.ERROR;
	private static int s_generation;
	private static NotificationReceived s_received;
	private static string s_playerId, s_pushToken;
	private static readonly List<IdsAvailableCallback> s_idsCallbacks = new List<IdsAvailableCallback>();
	// Changes the app made before the device was registered (or since its last update), sent with the next registration.
	private static readonly Dictionary<string, string> s_pendingTags = new Dictionary<string, string>();
	private static bool? s_pendingSubscribed;

	static OneSignal()
	{
		Engine.Resetting += () =>
		{
			s_generation++;
			s_received = null;
			s_playerId = s_pushToken = null;
			s_idsCallbacks.Clear();
			s_pendingTags.Clear();
			s_pendingSubscribed = null;
		};
	}

	private static readonly JsonSerializerSettings s_json = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };

	public class Builder
	{
		public Builder HandleNotificationReceived(NotificationReceived handler) { s_received = handler; return this; }
		/// <summary>Nobody taps a notification here, so the opened handler never fires.</summary>
		public Builder HandleNotificationOpened(NotificationOpened handler) { return this; }
		/// <summary>The stand-in never shows a system notification, which is what None asks for.</summary>
		public Builder InFocusDisplaying(OSInFocusDisplayOption option) { return this; }
		public void EndInit() { Register(s_generation); }
	}

	/// <summary>logLevel filters the stand-in's log lines; there is no screen for visual alerts.</summary>
	public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel) { s_logLevel = logLevel; }

	public static Builder StartInit(string appId, string googleProjectNumber)
	{
		s_generation++;
		s_received = null;
		s_playerId = s_pushToken = null;
		s_idsCallbacks.Clear();
		Log(LOG_LEVEL.VERBOSE, "StartInit app " + appId);
		return new Builder();
	}

	public static void IdsAvailable(IdsAvailableCallback callback)
	{
		s_idsCallbacks.Add(callback);
		if (s_playerId != null) { string id = s_playerId, token = s_pushToken; Engine.Post(() => callback(id, token)); }
	}

	public static void SendTag(string key, string value) { SendTags(new Dictionary<string, string> { { key, value } }); }

	public static void SendTags(Dictionary<string, string> tags)
	{
		foreach (KeyValuePair<string, string> t in tags) s_pendingTags[t.Key] = t.Value;
		if (s_playerId != null) Register(s_generation);
	}

	public static void SetSubscription(bool enable)
	{
		s_pendingSubscribed = enable;
		if (s_playerId != null) Register(s_generation);
	}

	public static void PostNotification(Dictionary<string, object> notification, OnPostNotificationSuccess onSuccess, OnPostNotificationFailure onFailure)
	{
		StandInConnection.Post("/onesignal/notifications", JsonConvert.SerializeObject(notification, s_json), (status, text) =>
		{
			Dictionary<string, object> response = Parse(text) as Dictionary<string, object> ?? new Dictionary<string, object> { { "error", text } };
			if (status == 200) { Log(LOG_LEVEL.VERBOSE, "notification posted: " + text); onSuccess?.Invoke(response); }
			else { Log(LOG_LEVEL.ERROR, "PostNotification failed (" + status + "): " + text); onFailure?.Invoke(response); }
		});
	}

	/// <summary>
	/// Creates or updates this device's player on the server (with any pending tags and subscription change);
	/// the first success of a generation hands out the ids and starts polling. Retries while the server is away.
	/// </summary>
	private static void Register(int generation)
	{
		JObject body = new JObject { ["device"] = UnityEngine.SystemInfo.deviceUniqueIdentifier };
		if (s_pendingTags.Count > 0) body["tags"] = JObject.FromObject(s_pendingTags);
		if (s_pendingSubscribed.HasValue) body["subscribed"] = s_pendingSubscribed.Value;
		s_pendingTags.Clear();
		s_pendingSubscribed = null;
		StandInConnection.Post("/onesignal/players", body, (status, text) =>
		{
			if (generation != s_generation) return;
			if (status != 200)
			{
				Log(LOG_LEVEL.ERROR, "registration failed (" + status + "): " + text);
				foreach (KeyValuePair<string, JToken> t in (JObject)body["tags"] ?? new JObject()) if (!s_pendingTags.ContainsKey(t.Key)) s_pendingTags[t.Key] = (string)t.Value;
				if (!s_pendingSubscribed.HasValue && body["subscribed"] != null) s_pendingSubscribed = (bool)body["subscribed"];
				Engine.After(PollInterval, () => { if (generation == s_generation) Register(generation); });
				return;
			}
			if (s_playerId != null) return;
			JObject r = JObject.Parse(text);
			s_playerId = (string)r["id"];
			s_pushToken = (string)r["push_token"];
			Log(LOG_LEVEL.VERBOSE, "registered as player " + s_playerId);
			foreach (IdsAvailableCallback cb in s_idsCallbacks.ToArray()) cb(s_playerId, s_pushToken);
			if (s_pendingTags.Count > 0 || s_pendingSubscribed.HasValue) Register(generation);
			Engine.After(PollInterval, () => Poll(generation));
		});
	}

	/// <summary>Fetches the notifications due for this player (the server drops them) and hands them to the received handler.</summary>
	private static void Poll(int generation)
	{
		if (generation != s_generation) return;
		StandInConnection.Post("/onesignal/pending", new { player_id = s_playerId }, (status, text) =>
		{
			if (generation != s_generation) return;
			Engine.After(PollInterval, () => Poll(generation));
			if (status != 200) { Log(LOG_LEVEL.ERROR, "poll failed (" + status + "): " + text); return; }
			foreach (OSNotification n in Arrange((List<object>)((Dictionary<string, object>)Parse(text))["notifications"]))
			{
				Log(LOG_LEVEL.VERBOSE, "received: " + n.payload.body);
				// A handler that throws loses only its own notification, not the rest of this poll.
				try { s_received?.Invoke(n); } catch (System.Exception e) { UnityEngine.Debug.LogException(e); }
			}
		});
	}

	/// <summary>
	/// One OSNotification per delivered notification, except that those of one poll sharing an android_group
	/// arrive as a single notification whose additionalData holds them under "stacked_notifications"
	/// (each item: its data plus "title" and "message").
	/// </summary>
	private static IEnumerable<OSNotification> Arrange(List<object> delivered)
	{
		List<Dictionary<string, object>> items = delivered.Cast<Dictionary<string, object>>().ToList();
		foreach (IGrouping<object, Dictionary<string, object>> g in items.GroupBy(n => n.TryGetValue("android_group", out object grp) && grp != null ? grp : n))
		{
			if (g.Count() == 1)
			{
				Dictionary<string, object> n = g.First();
				Dictionary<string, object> data = n["data"] as Dictionary<string, object>;
				string title = Text(n, "headings");
				if (title != null) { data = data ?? new Dictionary<string, object>(); if (!data.ContainsKey("title")) data["title"] = title; }
				yield return new OSNotification { payload = new OSNotificationPayload { body = Text(n, "contents"), additionalData = data }, isAppInFocus = true };
				continue;
			}
			List<object> stacked = new List<object>();
			foreach (Dictionary<string, object> n in g)
			{
				Dictionary<string, object> item = n["data"] as Dictionary<string, object> ?? new Dictionary<string, object>();
				item["title"] = Text(n, "headings") ?? "";
				item["message"] = Text(n, "contents");
				stacked.Add(item);
			}
			yield return new OSNotification
			{
				payload = new OSNotificationPayload { body = Text(g.Last(), "contents"), additionalData = new Dictionary<string, object> { { "stacked_notifications", stacked } } },
				isAppInFocus = true
			};
		}
	}

	private static string Text(Dictionary<string, object> n, string key)
	{
		return n.TryGetValue(key, out object v) && v is Dictionary<string, object> d && d.TryGetValue("en", out object en) ? en?.ToString() : null;
	}

	/// <summary>JSON as plain objects: Dictionary&lt;string,object&gt;, List&lt;object&gt;, string, long, double, bool, null.</summary>
	private static object Parse(string text)
	{
		try { return Plain(JToken.ReadFrom(new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })); }
		catch (JsonException) { return null; }
	}

	private static object Plain(JToken t)
	{
		switch (t.Type)
		{
			case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
			case JTokenType.Array: return t.Select(Plain).ToList();
			case JTokenType.Null: case JTokenType.Undefined: return null;
			default: return ((JValue)t).Value;
		}
	}

	private static void Log(LOG_LEVEL level, string message)
	{
		if (level > s_logLevel) return;
		if (level == LOG_LEVEL.ERROR) UnityEngine.Debug.LogError("OneSignal: " + message);
		else UnityEngine.Debug.Log("OneSignal: " + message);
	}
}
