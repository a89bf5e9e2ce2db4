// Stand-in for the game's own backend (PandoraHelpers posts https://backend.example/ludo/api/v2/{endpoint}, sent
// here as /backend/ludo/api/v2/{endpoint}): the lucky spin, which charges the spin's gems and pays a prize drawn
// from Data/backend.json into the PlayFab account (store section "playfab"); each spin is logged in store
// section "backend". (The table lookup of the same backend is PhotonService's.)
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
	public static class BackendService
	{
		public class State
		{
			/// <summary>The prizes drawn for each PlayFab id, oldest first.</summary>
			public Dictionary<string, List<string>> Spins = new Dictionary<string, List<string>>();
		}

		public static void Register(StandInServer server)
		{
			JObject spin = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(StandInServer.DataFolder, "backend.json")))["luckySpin"];
			JArray catalog = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(StandInServer.DataFolder, "playfab.json")))["catalogs"]["Main"];

			// A prize is a reel cell: "0" (bad luck), a coin amount, or the id of a catalog item whose bundled currencies it pays.
			server.Map("/backend/ludo/api/v2/lucky_spin", r =>
			{
				lock (server.Store)
				{
					PlayFabService.State st = server.Store.Section<PlayFabService.State>("playfab");
					string ticket = (string)r.Body["session_ticket"];
					if (ticket == null || !st.Sessions.TryGetValue(ticket, out string id)) throw new ServerError(401, "not signed in");
					PlayFabService.Account me = st.Accounts[id];
					int price = (int)spin["gemsForSpin"];
					if (me.Currencies.GetValueOrDefault("GE") < price) throw new ServerError(400, "not enough gems for a spin");

					List<JProperty> prizes = ((JObject)spin["prizes"]).Properties().ToList();
					int draw = RandomNumberGenerator.GetInt32(prizes.Sum(p => (int)p.Value));
					string prize = prizes.First(p => (draw -= (int)p.Value) < 0).Name;

					me.Currencies["GE"] -= price;
					Dictionary<string, int> pay = long.TryParse(prize, out long coins) ? new Dictionary<string, int> { { "CO", (int)coins } }
						: catalog.First(i => (string)i["ItemId"] == prize)["Bundle"]["BundledVirtualCurrencies"].ToObject<Dictionary<string, int>>();
					foreach (KeyValuePair<string, int> c in pay) me.Currencies[c.Key] = me.Currencies.GetValueOrDefault(c.Key) + c.Value;

					State log = server.Store.Section<State>("backend");
					if (!log.Spins.ContainsKey(id)) log.Spins[id] = new List<string>();
					log.Spins[id].Add(prize);
					server.Store.Save();
					return new { prize = prize, VirtualCurrency = me.Currencies };
				}
			});
		}
	}
}
