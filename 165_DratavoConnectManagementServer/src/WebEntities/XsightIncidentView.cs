using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// An XSight ticket found for a device.
    /// </summary>
    public class XsightIncidentView
    {
        /// <summary>
        /// TicketId is kept as a string.
        /// </summary>
        [JsonProperty("ticketId")]
        [JsonPropertyName("ticketId")]
        public string TicketId { get; set; }

        [JsonProperty("title")]
        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Status and Priority are strings as received and are not mapped to an enum.
        /// </summary>
        [JsonProperty("status")]
        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonProperty("priority")]
        [JsonPropertyName("priority")]
        public string Priority { get; set; }
    }
}
