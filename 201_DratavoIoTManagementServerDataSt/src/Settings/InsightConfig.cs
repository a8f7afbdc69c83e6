/*
 * Insight settings, a URL and an on/off flag, read from and written to the JSON keys "url" and
 * "enabled".
 */
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public class InsightConfig
    {
        [JsonProperty("url")]
        public string Url
        {
            get;
            set;
        }

        [JsonProperty("enabled")]
        public bool Enabled
        {
            get;
            set;
        }
    }
}
