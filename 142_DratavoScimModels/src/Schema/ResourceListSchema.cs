using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which wraps the list response from server for a SCIM request.
    /// </summary>
    public class ResourceListSchema : ListResponseSchema
    {
        /// <summary>
        /// Returns the list of matching <see cref="Resource"/> objects for a SCIM request.
        /// </summary>
        [JsonProperty(PropertyName = "Resources")]
        public IEnumerable<IResource> Resources { get; set; }

        /// <summary>
        /// Number of results returned in the query response
        /// </summary>
        [JsonProperty(PropertyName = "totalResults")]
        public override int TotalResult => Resources.Count();
    }
}
