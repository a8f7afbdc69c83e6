using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// An XSight incident to open for the given devices.
    /// </summary>
    public class XsightIncident
    {
        /// <summary>
        /// DeviceIds is null when the JSON omits it; an empty list names no device.
        /// </summary>
        [JsonProperty("deviceIds")]
        [JsonPropertyName("deviceIds")]
        public IEnumerable<int> DeviceIds { get; set; }

        [JsonProperty("title")]
        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Priority is a free string and is not checked here.
        /// </summary>
        [JsonProperty("priority")]
        [JsonPropertyName("priority")]
        public string Priority { get; set; }
    }
}
