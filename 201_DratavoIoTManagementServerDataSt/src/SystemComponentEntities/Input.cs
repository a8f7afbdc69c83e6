using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Dtd pack input definition model.
    /// Contains a string for the ID and a list of strings for the values.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// The non readable ID of the input.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Values of the input.
        /// </summary>
        [JsonPropertyName("values")]
        public List<string> Values { get; set; }

        /// <summary>
        /// Flag to indicate input has secret value. 
        /// </summary>
        [JsonPropertyName("secretPresent")]
        public bool SecretPresent { get; set; }
    }
}
