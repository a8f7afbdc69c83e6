using Newtonsoft.Json;
using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which specifies the properties of bulk config.
    /// </summary>
    public class BulkFeature : Feature
    {
        /// <summary>
        /// Maximum number of operations.
        /// </summary>
        [JsonProperty(PropertyName = "maxOperations")]
        public int MaxOperations { get; set; }

        /// <summary>
        /// Maximum payload size the bulk request.
        /// </summary>
        [JsonProperty(PropertyName = "maxPayloadSize")]
        public int MaxPayloadSize { get; set; }
    }
}
