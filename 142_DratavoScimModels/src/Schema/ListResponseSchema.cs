using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which specifies the list of results for  a SCIM request.
    /// </summary>
    public abstract class ListResponseSchema : Schema
    {
        /// <summary>
        /// Constructor which sets the Schema.
        /// </summary>
        public ListResponseSchema() : base("urn:ietf:params:scim:api:messages:2.0:ListResponse")
        {
            // "schemas" is filled only through AddSchema, so every list response needs this call.
            AddSchema("urn:ietf:params:scim:api:messages:2.0:ListResponse");
        }

        /// <summary>
        /// Number of results returned in a query response.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults")]
        public abstract int TotalResult { get; }
    }
}
