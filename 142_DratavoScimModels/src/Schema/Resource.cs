using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Common attributes which required by all resource classes. 
    /// </summary>
    /// <remarks>https://tools.ietf.org/html/rfc7643#section-3.1 </remarks>
    public abstract class Resource : Schema, IResource
    {
        /// <summary>
        /// Constructs the resource with its schema identifier.
        /// </summary>
        /// <param name="schemaIdentifier">Schema identifier of the resource.</param>
        protected Resource(string schemaIdentifier) : base(schemaIdentifier)
        {
        }

        /// <summary>
        /// A unique identifier for a SCIM resource as defined by the service provider.
        /// </summary>
        [Description("Unique identifier for a resource")]
        [JsonProperty(PropertyName = "id")]
        public string Identifier { get; set; }

        /// <summary>
        /// An identifier for the resource as defined by the provisioning client.
        /// </summary>
        [Description("An identifier of a provisioning client")]
        [JsonProperty(PropertyName = "externalId")]
        public string ExternalIdentifier { get; set; }

        /// <summary>
        /// Resource metadata.
        /// </summary>
        [Description("Resource Metadata")]
        [JsonProperty(PropertyName = "meta")]
        public virtual Metadata Metadata { get; }

        /// <summary>
        /// Custom Attributes in the resource.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, Newtonsoft.Json.Linq.JToken> CustomAttributes { get; set; }

        /// <summary>
        /// List of extends.
        /// </summary>
        [JsonIgnore]
        public IDictionary<string, ResourceExtension> CustomExtension { get; set; }

        /// <summary>
        /// Resource Definition which has supported extends.
        /// </summary>
        [JsonIgnore]
        public abstract ResourceTypeDefinition ResourceDefinition { get; }
    }
}
