using Newtonsoft.Json;
using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Class which defines the Resource and the schema which it supports. 
    /// It is used by the service consumers to discover the schemas supported by <see cref="ServiceProviderConfiguration"/>. 
    /// </summary>
    public class ResourceTypeDefinition : Schema.Schema, IResource
    {
        /// <summary>
        /// Default constructor for Resource Type Definition.
        /// </summary>
        public ResourceTypeDefinition() : base("urn:ietf:params:scim:schemas:core:2.0:ResourceType")
        {
        }

        /// <summary>
        /// Constructor for Resource Type Definition.
        /// </summary>
        /// <param name="identifier">Name of the resource type.</param>
        /// <param name="name">Name of Resource.</param>
        /// <param name="schema">Schema which resource support.</param>
        /// <param name="endPoint">EndPoint.</param>
        /// <param name="description">Description of the resource.</param>
        public ResourceTypeDefinition(string identifier, string name, string schema, string endPoint, 
            string description): base("urn:ietf:params:scim:schemas:core:2.0:ResourceType")
        {
            // Name, Schema, Endpoint and Description are get-only, so this constructor is the only
            // place they can be set; the parameterless constructor leaves them null.
            Identifier = identifier;
            Name = name;
            Schema = schema;
            Endpoint = endPoint;
            Description = description;
            // The schema is added here as well as passed to the base, because the base constructor
            // only records the identifier and does not fill the serialized "schemas" list.
            AddSchema("urn:ietf:params:scim:schemas:core:2.0:ResourceType");
        }

        /// <summary>
        /// Identifier.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Identifier { get; set; }

        /// <summary>
        /// Name of the Resource.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Endpoint resource.
        /// </summary>
        public string Endpoint { get; }

        /// <summary>
        /// Description of the resource.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Schema supported by the resource.
        /// </summary>
        public string Schema { get; }

        /// <summary>
        /// Metadata of the resource.
        /// </summary>
        [JsonProperty(PropertyName = "meta")]
        public Metadata Metadata { get; } = new Metadata { ResourceType = "ResourceType" };
    }
}
