using Newtonsoft.Json;
using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// General Properties of a feature.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Indicate the feature is supported or not.
        /// </summary>
        [JsonProperty(PropertyName = "supported")]
        public bool Supported { get; set; }
    }
}
