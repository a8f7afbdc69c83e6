using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.Streaming
{
    /// <summary>
    /// Streaming endpoint
    /// </summary>
    public class StreamingEndpoint
    {
        /// <summary>
        /// Stack host name
        /// </summary>
        [JsonProperty]
        public string HostDnsName { get; set; }

        /// <summary>
        /// Stack port
        /// </summary>
        [JsonProperty]
        public int Port { get; set; }

        /// <summary>
        /// Stack priority
        /// </summary>
        [JsonProperty]
        public int Priority { get; set; }
    }
}
