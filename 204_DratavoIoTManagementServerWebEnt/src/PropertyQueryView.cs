using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Max and Min are strings, so parsing them as numbers is left to whoever applies the filter.
    /// </summary>
    public class PropertyQueryView
    {
        /// <summary>
        /// The Name of the Property to search for e.g. powerLevel
        /// </summary>
        [JsonProperty("propertyName")]
        [JsonPropertyName("propertyName")]
        public string PropertyName { get; set; }

        /// <summary>
        /// An optional maximum value for the property if the property is numerical
        /// </summary>
        [JsonProperty("max")]
        [JsonPropertyName("max")]
        public string Max { get; set; }

        /// <summary>
        /// An optional minumum value for the property if the property is numerical
        /// </summary>
        [JsonProperty("min")]
        [JsonPropertyName("min")]
        public string Min { get; set; }
    }
}
