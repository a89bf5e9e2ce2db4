/*
 * Shared read-only account settings: a download group name, an IP geolocation service address and
 * a fallback country code.
 */
using Newtonsoft.Json;

namespace GaltaRio.ToolBox.Accounts
{
    static class Constants
    {
        public static readonly string DownloadGroup = "accounts";
        public static readonly string GeoIPServiceURL = "https://freegeoip.net/json/";
        public static readonly string DefaultCountry = "US";
    }
}
