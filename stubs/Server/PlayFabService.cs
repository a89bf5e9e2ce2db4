// Stand-in for the PlayFab title backend: the Client REST API (/playfab/Client/{Op}) with accounts, sessions,
// user data, statistics, currencies, inventory, friends, the catalog and Photon tokens (store sections
// "playfab" and "photonTokens"); starting balances, title data and catalogs come from Data/playfab.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
	public static class PlayFabService
	{
		public class DataRecord { public string Value; public string Permission; public DateTime LastUpdated; }
		public class ItemInstance { public string ItemInstanceId, ItemId, DisplayName, CatalogVersion; public DateTime? PurchaseDate, Expiration; }

		public class Account
		{
			public string PlayFabId, AndroidDeviceId, FacebookId, GoogleId, CustomId, DisplayName, AvatarUrl;
			public DateTime Created;
			public DateTime? LastLogin;
			public Dictionary<string, DataRecord> Data = new Dictionary<string, DataRecord>();
			public Dictionary<string, DataRecord> ReadOnlyData = new Dictionary<string, DataRecord>();
			public Dictionary<string, int> Statistics = new Dictionary<string, int>();
			public Dictionary<string, int> Currencies = new Dictionary<string, int>();
			public List<ItemInstance> Inventory = new List<ItemInstance>();
		}

		public class State
		{
			public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
			public Dictionary<string, string> Sessions = new Dictionary<string, string>();
		}

		private class Fail : Exception
		{
			public readonly int Http, Code;
			public readonly string Error;
			public Fail(int http, string error, int code, string message) : base(message) { Http = http; Error = error; Code = code; }
		}

		public static void Register(StandInServer server)
		{
			JObject title = JObject.Parse(File.ReadAllText(Path.Combine(StandInServer.DataFolder, "playfab.json")));
			server.Map("/playfab/Client/", r =>
			{
				try
				{
					lock (server.Store) return new { code = 200, status = "OK", data = Handle(server, title, r.Path.Substring("/playfab/Client/".Length), r) };
				}
				catch (Fail f)
				{
					return new { code = f.Http, status = f.Http == 401 ? "Unauthorized" : f.Http == 404 ? "NotFound" : "BadRequest", error = f.Error, errorCode = f.Code, errorMessage = f.Message };
				}
			});
		}

		private static object Handle(StandInServer server, JObject title, string op, Request r)
		{
			State st = server.Store.Section<State>("playfab");
			JObject b = r.Body;
			switch (op)
			{
				case "LoginWithAndroidDeviceID": return Login(server, title, b, a => a.AndroidDeviceId, (a, v) => a.AndroidDeviceId = v, Required(b, "AndroidDeviceId"));
				case "LoginWithCustomID": return Login(server, title, b, a => a.CustomId, (a, v) => a.CustomId = v, Required(b, "CustomId"));
				case "LoginWithFacebook":
					string fb = FacebookService.UserForToken(server, Required(b, "AccessToken")) ?? throw new Fail(400, "InvalidFacebookToken", 1013, "Facebook access token is not valid");
					return Login(server, title, b, a => a.FacebookId, (a, v) => a.FacebookId = v, fb);
				case "LoginWithGoogleAccount":
					string g = GoogleService.UserForCode(server, Required(b, "ServerAuthCode")) ?? throw new Fail(400, "InvalidGoogleToken", 1290, "Google server auth code is not valid or was already used");
					return Login(server, title, b, a => a.GoogleId, (a, v) => a.GoogleId = v, g);
			}

			string ticket = r.Header("X-Authentication");
			// Tickets stay valid for as long as the store keeps them, unlike PlayFab, whose
			// session tickets expire after 24 hours.
			if (ticket == null || !st.Sessions.TryGetValue(ticket, out string myId)) throw new Fail(401, "NotAuthenticated", 1074, "This API method does not allow anonymous callers.");
			Account me = Ready(st.Accounts[myId], title);
			switch (op)
			{
				case "GetPhotonAuthenticationToken":
					Required(b, "PhotonApplicationId");
					string token = RandomNumberGenerator.GetHexString(48, true);
					server.Store.Section<Dictionary<string, string>>("photonTokens")[token] = me.PlayFabId;
					server.Store.Save();
					return new { PhotonCustomAuthenticationToken = token };
				case "UpdateUserTitleDisplayName":
					string name = Required(b, "DisplayName");
					// Only the length is checked here, while PlayFab also refuses a display name
					// that another player of the title already uses.
					if (name.Length < 3 || name.Length > 25) throw new Fail(400, "InvalidParams", 1000, "DisplayName must be between 3 and 25 characters");
					me.DisplayName = name;
					server.Store.Save();
					return new { DisplayName = name };
				case "UpdateAvatarUrl":
					me.AvatarUrl = Required(b, "ImageUrl");
					server.Store.Save();
					return new { };
				case "UpdateUserData":
					return UpdateUserData(server, me, b);
				case "GetUserInventory":
					return new { Inventory = me.Inventory, VirtualCurrency = me.Currencies, VirtualCurrencyRechargeTimes = new { } };
				case "GetFriendsList":
					// Friends come only from Facebook, and only those who have an account here.
					// PlayFab's list also holds friends added by PlayFab id, username or email.
					List<string> fbFriends = b.Value<bool?>("IncludeFacebookFriends") == true && me.FacebookId != null ? FacebookService.FriendsOf(server, me.FacebookId) : new List<string>();
					return new
					{
						Friends = st.Accounts.Values.Where(a => a != me && a.FacebookId != null && fbFriends.Contains(a.FacebookId))
							.Select(a => new { FriendPlayFabId = a.PlayFabId, TitleDisplayName = a.DisplayName, FacebookInfo = new { FacebookId = a.FacebookId } })
					};
				case "GetPlayerCombinedInfo":
					string id = (string)b["PlayFabId"] ?? me.PlayFabId;
					if (!st.Accounts.TryGetValue(id, out Account other)) throw new Fail(400, "AccountNotFound", 1001, "User not found");
					return new { PlayFabId = id, InfoResultPayload = Payload(title, Ready(other, title), b["InfoRequestParameters"] as JObject ?? new JObject(), other == me) };
				case "GetCatalogItems":
					// A request without CatalogVersion reads the catalog named "Main" here, while
					// PlayFab falls back to the title's primary catalog.
					string version = (string)b["CatalogVersion"] ?? "Main";
					if (!(title["catalogs"]?[version] is JArray catalog)) throw new Fail(400, "InvalidParams", 1000, "No catalog " + version);
					return new { Catalog = catalog.Select(i => { JObject item = (JObject)i.DeepClone(); item["CatalogVersion"] = version; item["Consumable"] = item["Consumable"] ?? new JObject(); return item; }) };
				case "ValidateGooglePlayPurchase":
					// Every receipt is refused, unlike PlayFab, which checks the purchase with
					// Google Play and grants the bought items.
					throw new Fail(400, "ReceiptDenied", 1141, "Receipt refused: the stand-in Google Play store makes no purchases");
			}
			// Any Client API not handled above gets 404 APINotFound here, though PlayFab serves
			// many more.
			throw new Fail(404, "APINotFound", 1133, "The API " + op + " is not supported");
		}

		private static string Required(JObject b, string field)
		{
			string v = (string)b[field];
			if (string.IsNullOrEmpty(v)) throw new Fail(400, "InvalidParams", 1000, field + " is required");
			return v;
		}

		/// <summary>Every account holds every currency of the title.</summary>
		private static Account Ready(Account a, JObject title)
		{
			foreach (JProperty c in ((JObject)title["startingCurrencies"]).Properties())
				if (!a.Currencies.ContainsKey(c.Name)) a.Currencies[c.Name] = (int)c.Value;
			return a;
		}

		private static object Login(StandInServer server, JObject title, JObject b, Func<Account, string> key, Action<Account, string> link, string id)
		{
			State st = server.Store.Section<State>("playfab");
			Account a = st.Accounts.Values.FirstOrDefault(x => key(x) == id);
			bool created = a == null;
			if (created)
			{
				if (b.Value<bool?>("CreateAccount") != true) throw new Fail(400, "AccountNotFound", 1001, "User not found");
				a = new Account { PlayFabId = RandomNumberGenerator.GetHexString(16), Created = DateTime.UtcNow };
				link(a, id);
				st.Accounts[a.PlayFabId] = a;
			}
			Ready(a, title);
			DateTime? previous = a.LastLogin;
			a.LastLogin = DateTime.UtcNow;
			string ticket = a.PlayFabId + "-" + RandomNumberGenerator.GetHexString(32);
			st.Sessions[ticket] = a.PlayFabId;
			server.Store.Save();
			return new
			{
				SessionTicket = ticket,
				PlayFabId = a.PlayFabId,
				NewlyCreated = created,
				LastLoginTime = previous,
				InfoResultPayload = b["InfoRequestParameters"] is JObject p ? Payload(title, a, p, true) : null
			};
		}

		/// <summary>Combined info as requested; every collection is present (empty when not asked for or not visible).</summary>
		private static object Payload(JObject title, Account a, JObject p, bool self)
		{
			Func<string, bool> get = f => p.Value<bool?>(f) == true;
			List<string> keys = p["UserReadOnlyDataKeys"]?.ToObject<List<string>>();
			Func<Dictionary<string, DataRecord>, IEnumerable<string>, Dictionary<string, DataRecord>> visible = (data, only) => data
				.Where(kv => (self || kv.Value.Permission == "Public") && (only == null || only.Contains(kv.Key))).ToDictionary(kv => kv.Key, kv => kv.Value);
			return new
			{
				AccountInfo = get("GetUserAccountInfo") ? new { PlayFabId = a.PlayFabId, Created = a.Created, TitleInfo = new { DisplayName = a.DisplayName, AvatarUrl = a.AvatarUrl, Created = a.Created, LastLogin = a.LastLogin } } : null,
				PlayerProfile = get("GetPlayerProfile") ? new { PlayerId = a.PlayFabId, DisplayName = a.DisplayName, AvatarUrl = a.AvatarUrl, Created = a.Created, LastLogin = a.LastLogin, Statistics = a.Statistics.Select(s => new { Name = s.Key, Value = s.Value }) } : null,
				PlayerStatistics = a.Statistics.Where(s => get("GetPlayerStatistics")).Select(s => new { StatisticName = s.Key, Value = s.Value }),
				TitleData = get("GetTitleData") ? title["titleData"] : new JObject(),
				UserData = get("GetUserData") ? visible(a.Data, null) : new Dictionary<string, DataRecord>(),
				UserReadOnlyData = get("GetUserReadOnlyData") ? visible(a.ReadOnlyData, keys) : new Dictionary<string, DataRecord>(),
				UserVirtualCurrency = get("GetUserVirtualCurrency") && self ? a.Currencies : new Dictionary<string, int>(),
				UserInventory = get("GetUserInventory") && self ? a.Inventory : new List<ItemInstance>()
			};
		}

		/// <summary>Sets and removes keys with one permission for all; read-only keys cannot be written.</summary>
		private static object UpdateUserData(StandInServer server, Account me, JObject b)
		{
			Dictionary<string, string> data = b["Data"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
			List<string> remove = b["KeysToRemove"]?.ToObject<List<string>>() ?? new List<string>();
			string permission = (string)b["Permission"] ?? "Private";
			if (permission != "Public" && permission != "Private") throw new Fail(400, "InvalidParams", 1000, "Permission must be Public or Private");
			string clash = data.Keys.Concat(remove).FirstOrDefault(k => me.ReadOnlyData.ContainsKey(k));
			if (clash != null) throw new Fail(400, "InvalidParams", 1000, "Key " + clash + " is read-only data");
			foreach (KeyValuePair<string, string> kv in data)
			{
				if (kv.Value == null) me.Data.Remove(kv.Key);
				else me.Data[kv.Key] = new DataRecord { Value = kv.Value, Permission = permission, LastUpdated = DateTime.UtcNow };
			}
			foreach (string k in remove) me.Data.Remove(k);
			server.Store.Save();
			return new { };
		}
	}
}
