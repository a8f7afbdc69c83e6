using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Input values for one stored property.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// The id of the related stored property
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// The values of the input
        /// </summary>
        [JsonPropertyName("values")]
        public List<string> Values { get; set; }

        /// <summary>
        /// Whether or not the provided input contained sensitive information
        /// </summary>
        [JsonPropertyName("secretPresent")]
        public bool SecretPresent { get; set; }
    }
}
