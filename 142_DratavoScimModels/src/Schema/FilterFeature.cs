using Newtonsoft.Json;
using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class with Filter options.
    /// </summary>
    public class FilterFeature : Feature
    {
        /// <summary>
        /// Maximum number of results fetched on filter request.
        /// </summary>
        [JsonProperty(PropertyName = "maxResults")]
        public int MaxResults { get; set; }
    }
}
