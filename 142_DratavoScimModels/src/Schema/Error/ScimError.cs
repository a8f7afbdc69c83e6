using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema.Error
{
    /// <summary>
    /// Class which is used to serialize the error response from the service provider. 
    /// </summary>
    public class ScimError : Schema
    {
        /// <summary>
        /// Constructor with defined schema.
        /// </summary>
        public ScimError(): base("urn:ietf:params:scim:api:messages:2.0:Error")
        {
            // The error schema URI goes into "schemas" so clients can recognise the body as an
            // error message.
            AddSchema("urn:ietf:params:scim:api:messages:2.0:Error");
        }

        /// <summary>
        /// Human readable description of <see cref="Schema.Resource"/>.
        /// </summary>
        [JsonProperty(PropertyName = "detail")]
        public virtual string Detail { get; set; }

        /// <summary>
        /// Type of <see cref="ScimError"/>.
        /// </summary>
        [JsonProperty(PropertyName = "scimType")]
        public virtual string ScimType { get; set; }

        /// <summary>
        /// Http Status code.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public virtual string Status { get; set; }
    }
}
