// Stand-in for the OneSignal push service: a player id per device, and notifications kept for the
// players they name until each device fetches them (store section "onesignal").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
	public static class OneSignalService
	{
		public class PlayerRecord
		{
			public string Device;
			public string PushToken;
			public bool Subscribed = true;
			public Dictionary<string, string> Tags = new Dictionary<string, string>();
		}

		public class Notification
		{
			public string Id;
			public string PlayerId;
			public DateTime SendAfter;
			public Dictionary<string, string> Headings;
			public Dictionary<string, string> Contents;
			public JToken Data;
			public string LargeIcon;
			public string AndroidGroup;
		}

		public class State
		{
			/// <summary>By player id.</summary>
			public Dictionary<string, PlayerRecord> Players = new Dictionary<string, PlayerRecord>();
			/// <summary>Not yet delivered, in the order they were posted.</summary>
			public List<Notification> Pending = new List<Notification>();
		}

		public static void Register(StandInServer server)
		{
			State state = server.Store.Section<State>("onesignal");

			// Creates the device's player on first sight (the same device keeps its id), applies tags and subscription.
			server.Map("/onesignal/players", r =>
			{
				string device = (string)r.Body["device"];
				if (string.IsNullOrEmpty(device)) throw new ServerError(400, "device is required");
				lock (server.Store)
				{
					KeyValuePair<string, PlayerRecord> p = state.Players.FirstOrDefault(kv => kv.Value.Device == device);
					if (p.Value == null)
					{
						// A new device gets a push token made up here from a GUID, whereas
						// OneSignal records the token that the device's push provider issued.
						p = new KeyValuePair<string, PlayerRecord>(Guid.NewGuid().ToString(), new PlayerRecord { Device = device, PushToken = "push-" + Guid.NewGuid().ToString("N") });
						state.Players[p.Key] = p.Value;
					}
					if (r.Body["tags"] is JObject tags) foreach (JProperty t in tags.Properties()) p.Value.Tags[t.Name] = (string)t.Value;
					if (r.Body["subscribed"] != null) p.Value.Subscribed = (bool)r.Body["subscribed"];
					server.Store.Save();
					return new { id = p.Key, push_token = p.Value.PushToken, subscribed = p.Value.Subscribed };
				}
			});

			server.Map("/onesignal/notifications", r =>
			{
				// Read again without turning date-like strings into dates, so data comes back exactly as sent.
				JObject body = (JObject)JToken.ReadFrom(new JsonTextReader(new StringReader(r.RawBody)) { DateParseHandling = DateParseHandling.None });
				Dictionary<string, string> contents = Texts(body, "contents"), headings = Texts(body, "headings");
				if (contents == null || !contents.ContainsKey("en")) throw new ServerError(400, "contents must have an English (\"en\") entry");
				if (headings != null && !headings.ContainsKey("en")) throw new ServerError(400, "headings must have an English (\"en\") entry");
				if (!(body["include_player_ids"] is JArray ids) || ids.Count == 0) throw new ServerError(400, "include_player_ids must name at least one player");
				if (body["data"] != null && body["data"].Type != JTokenType.Object && body["data"].Type != JTokenType.Null) throw new ServerError(400, "data must be an object");
				DateTime sendAfter = DateTime.UtcNow;
				if (body["send_after"] != null && TryParseTime((string)body["send_after"], out DateTime at)) sendAfter = at;
				string id = Guid.NewGuid().ToString();
				lock (server.Store)
				{
					List<string> named = ids.Select(i => (string)i).Distinct().ToList();
					List<string> invalid = named.Where(i => i == null || !state.Players.ContainsKey(i)).ToList();
					List<string> recipients = named.Except(invalid).Where(i => state.Players[i].Subscribed).ToList();
					if (recipients.Count == 0)
						throw new ServerError(400, invalid.Count > 0 ? "invalid player ids: " + string.Join(", ", invalid) : "none of the named players is subscribed");
					foreach (string player in recipients)
						state.Pending.Add(new Notification
						{
							Id = id, PlayerId = player, SendAfter = sendAfter, Headings = headings, Contents = contents,
							Data = body["data"], LargeIcon = (string)body["large_icon"], AndroidGroup = (string)body["android_group"]
						});
					server.Store.Save();
					if (invalid.Count > 0) return new { id, recipients = recipients.Count, errors = new { invalid_player_ids = invalid } };
					return new { id, recipients = recipients.Count };
				}
			});

			// Hands a player the notifications that are due, and forgets them.
			server.Map("/onesignal/pending", r =>
			{
				string player = (string)r.Body["player_id"];
				lock (server.Store)
				{
					if (player == null || !state.Players.ContainsKey(player)) throw new ServerError(400, "unknown player id: " + player);
					DateTime now = DateTime.UtcNow;
					List<Notification> due = state.Pending.Where(n => n.PlayerId == player && n.SendAfter <= now).ToList();
					if (due.Count > 0) { state.Pending.RemoveAll(due.Contains); server.Store.Save(); }
					return new
					{
						notifications = due.Select(n => new
						{
							id = n.Id, headings = n.Headings, contents = n.Contents, data = n.Data,
							large_icon = n.LargeIcon, android_group = n.AndroidGroup
						})
					};
				}
			});
		}

		private static Dictionary<string, string> Texts(JObject body, string key)
		{
			return body[key] is JObject o ? o.Properties().ToDictionary(p => p.Name, p => (string)p.Value) : null;
		}

		/// <summary>A time in UTC, as the game writes it (DateTime.ToString("U"), whose wording follows the culture) or ISO.</summary>
		private static bool TryParseTime(string text, out DateTime at)
		{
			const DateTimeStyles utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
			return DateTime.TryParse(text, CultureInfo.InvariantCulture, utc, out at) || DateTime.TryParse(text, CultureInfo.CurrentCulture, utc, out at);
		}
	}
}
