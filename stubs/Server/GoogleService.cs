// Stand-in for Google sign-in on Play Games (/google/...): users and one-time server auth codes, kept in store
// section "google".
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace StandIn.Server
{
	public static class GoogleService
	{
		public class User { public string Id, Login, Name; }

		public class State
		{
			public Dictionary<string, User> Users = new Dictionary<string, User>();
			public Dictionary<string, string> Codes = new Dictionary<string, string>();
		}

		private static State Of(StandInServer s) { return s.Store.Section<State>("google"); }

		private static string NewCode(StandInServer s, string userId)
		{
			string code = "4/" + RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_", 40);
			Of(s).Codes[code] = userId;
			s.Store.Save();
			return code;
		}

		public static void Register(StandInServer server)
		{
			// Sign-in of the device's user (created on first use, with its gamer name if it has one) gives its id, name and a fresh auth code.
			server.Map("/google/signin", r =>
			{
				string login = (string)r.Body["user"] ?? throw new ServerError(400, "user is required");
				lock (server.Store)
				{
					State st = Of(server);
					User u = st.Users.Values.FirstOrDefault(x => x.Login == login);
					if (u == null)
					{
						u = new User { Id = "g" + string.Concat(Enumerable.Range(0, 20).Select(_ => RandomNumberGenerator.GetInt32(10))), Login = login, Name = (string)r.Body["name"] ?? "" };
						st.Users[u.Id] = u;
					}
					return new { id = u.Id, name = u.Name, code = NewCode(server, u.Id) };
				}
			});

			server.Map("/google/code", r =>
			{
				string id = (string)r.Body["id"];
				lock (server.Store)
				{
					if (id == null || !Of(server).Users.ContainsKey(id)) throw new ServerError(404, "No signed-in Google user " + id);
					return new { code = NewCode(server, id) };
				}
			});
		}

		/// <summary>The Google user an auth code was issued to, or null; a code works once.</summary>
		public static string UserForCode(StandInServer s, string code)
		{
			lock (s.Store)
			{
				if (code == null || !Of(s).Codes.Remove(code, out string id)) return null;
				s.Store.Save();
				return id;
			}
		}
	}
}
