// Stand-in for the Geo-IP lookup host (Constants.GeoIPServiceURL, https://freegeoip.net/json/, sent here as
// /geoip/json/): answers the caller's country_code and city from the table in Data/geoip.json; an address
// the table does not hold gets an error.
using System.IO;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
	public static class GeoIPService
	{
		public static void Register(StandInServer server)
		{
			JObject table = JObject.Parse(File.ReadAllText(Path.Combine(StandInServer.DataFolder, "geoip.json")));
			server.Map("/geoip/", r => table[r.Address] ?? throw new ServerError(404, "no location for " + r.Address));
		}
	}
}
