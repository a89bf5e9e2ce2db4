// Stand-in for Facebook's login and Graph API (/facebook/...): users, access tokens, profiles, friends (every
// other user the server knows), app requests and feed posts, kept in store section "facebook".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
	public static class FacebookService
	{
		public class User { public string Id, Login, FirstName, Locale; public int MinAge; }

		public class State
		{
			public Dictionary<string, User> Users = new Dictionary<string, User>();
			public Dictionary<string, string> Tokens = new Dictionary<string, string>();
			public List<JObject> Requests = new List<JObject>();
			public List<JObject> Posts = new List<JObject>();
		}

		private static State Of(StandInServer s) { return s.Store.Section<State>("facebook"); }

		public static void Register(StandInServer server)
		{
			// Login for the device's user (created on first use) gives a new access token.
			server.Map("/facebook/login", r =>
			{
				string login = (string)r.Body["user"] ?? throw new ServerError(400, "user is required");
				lock (server.Store)
				{
					State st = Of(server);
					User u = st.Users.Values.FirstOrDefault(x => x.Login == login);
					if (u == null)
					{
						// Every new user gets locale en_US and a minimum age of 21 here, whereas
						// Facebook reports each user's own locale and age range.
						u = new User { Id = "10" + Digits(13), Login = login, FirstName = (string)r.Body["name"] ?? login, Locale = "en_US", MinAge = 21 };
						st.Users[u.Id] = u;
					}
					// Each login adds one more token and keeps the older ones valid. Here tokens
					// never expire, unlike Facebook access tokens, which do.
					string token = "EAA" + RandomNumberGenerator.GetHexString(40);
					st.Tokens[token] = u.Id;
					server.Store.Save();
					return new { access_token = token, user_id = u.Id, permissions = r.Body["permissions"] };
				}
			});

			// Graph GET: "{id|me}?fields=..." and "me/friends?offset=&limit=&fields=...".
			server.Map("/facebook/graph", r =>
			{
				lock (server.Store)
				{
					State st = Of(server);
					string me = Caller(server, r.Body);
					string[] parts = ((string)r.Body["query"] ?? "").Split('?');
					string[] path = parts[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Where(p => !(p.Length > 1 && p[0] == 'v' && char.IsDigit(p[1]))).ToArray();
					Dictionary<string, string> q = (parts.Length > 1 ? parts[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries)
						.Select(kv => kv.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "");
					string[] fields = (q.TryGetValue("fields", out string f) ? f : "id,name").Split(',');
					string id = path.Length > 0 && path[0] != "me" ? path[0] : me;
					if (!st.Users.TryGetValue(id, out User user)) throw new ServerError(404, "Object with ID '" + id + "' does not exist");
					if (path.Length == 1) return Profile(user, fields);
					if (path.Length != 2 || path[1] != "friends" || id != me) throw new ServerError(400, "Unsupported get request: " + parts[0]);
					int offset = q.TryGetValue("offset", out string o) ? int.Parse(o) : 0, limit = q.TryGetValue("limit", out string l) ? int.Parse(l) : 25;
					// Facebook lists only those friends who also use the app and granted it the
					// friends permission; here every other known user counts.
					List<string> friends = FriendsOf(server, me);
					if (q.TryGetValue("after", out string after)) offset = friends.IndexOf(after) + 1;
					List<string> page = friends.Skip(offset).Take(limit).ToList();
					return new
					{
						data = page.Select(x => Profile(st.Users[x], fields)),
						paging = new { cursors = new { before = page.FirstOrDefault(), after = page.LastOrDefault() } },
						summary = new { total_count = friends.Count }
					};
				}
			});

			// An app request goes to the named users, or (as if all were picked in the dialog) to every friend.
			server.Map("/facebook/apprequest", r =>
			{
				lock (server.Store)
				{
					string me = Caller(server, r.Body);
					List<string> to = r.Body["to"]?.ToObject<List<string>>() ?? new List<string>();
					if (to.Count == 0)
					{
						List<string> exclude = r.Body["exclude_ids"]?.ToObject<List<string>>() ?? new List<string>();
						to = FriendsOf(server, me).Where(x => !exclude.Contains(x)).Take((int?)r.Body["max_recipients"] ?? int.MaxValue).ToList();
					}
					if (to.Count == 0) return new { cancelled = true };
					string unknown = to.FirstOrDefault(x => !Of(server).Users.ContainsKey(x));
					if (unknown != null) throw new ServerError(400, "Unknown recipient " + unknown);
					string id = Digits(15);
					Of(server).Requests.Add(new JObject { ["id"] = id, ["from"] = me, ["to"] = new JArray(to), ["message"] = r.Body["message"], ["data"] = r.Body["data"], ["title"] = r.Body["title"], ["created"] = DateTime.UtcNow });
					server.Store.Save();
					return new { request = id, to };
				}
			});

			server.Map("/facebook/feed", r =>
			{
				lock (server.Store)
				{
					string me = Caller(server, r.Body);
					JObject post = (JObject)r.Body.DeepClone();
					post.Remove("access_token");
					post["id"] = me + "_" + Digits(15);
					post["from"] = me;
					post["created"] = DateTime.UtcNow;
					Of(server).Posts.Add(post);
					server.Store.Save();
					return new { post_id = post["id"] };
				}
			});
		}

		private static string Caller(StandInServer s, JObject body)
		{
			return UserForToken(s, (string)body["access_token"]) ?? throw new ServerError(401, "Invalid OAuth access token");
		}

		private static string Digits(int n) { return string.Concat(Enumerable.Range(0, n).Select(_ => RandomNumberGenerator.GetInt32(10))); }

		private static Dictionary<string, object> Profile(User u, string[] fields)
		{
			Dictionary<string, object> all = new Dictionary<string, object>
			{
				["id"] = u.Id, ["name"] = u.FirstName, ["first_name"] = u.FirstName, ["locale"] = u.Locale, ["age_range"] = new { min = u.MinAge }
			};
			return all.Where(kv => fields.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value);
		}

		/// <summary>The Facebook user an access token belongs to, or null.</summary>
		public static string UserForToken(StandInServer s, string token)
		{
			lock (s.Store) return token != null && Of(s).Tokens.TryGetValue(token, out string id) ? id : null;
		}

		/// <summary>A user's friends: every other Facebook user the server knows.</summary>
		public static List<string> FriendsOf(StandInServer s, string fbUserId)
		{
			lock (s.Store) return Of(s).Users.Keys.Where(id => id != fbUserId).ToList();
		}
	}
}
