using System.ComponentModel;
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Common Attributes of type <see cref="Resource"/> named Role.
    /// </summary>
    [ScimType(Id = "urn:scim:schemas:2.0:Role", Name = "Role", Description = "Role Schema")]
    public class Role : Resource
    {
        /// <summary>
        /// Constructor which sets the schema.
        /// </summary>
        public Role() : base("urn:scim:schemas:2.0:Role")
        {
            // Role has a fixed definition with no schema extensions, unlike User and Group, and
            // leaves CustomExtension unset.
            AddSchema("urn:scim:schemas:2.0:Role");
        }

        /// <summary>
        /// A human-readable name of the resource defined by the service provider.
        /// </summary>
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Resource metadata.
        /// </summary>
        [Description("Resource metadata")]
        [JsonProperty(PropertyName = "meta")]
        public override Metadata Metadata { get; } = new ResourceMetadata { ResourceType = "Role" };

        /// <summary>
        /// Resource Definition.
        /// </summary>
        [JsonIgnore]
        public override ResourceTypeDefinition ResourceDefinition
        {
            // A new instance is returned on each read, so changes to a returned definition are not
            // kept.
            get { return new ResourceTypeDefinition("Role", "Role", "urn:scim:schemas:2.0:Role", "/Roles", "Manage user roles"); }
        }
    }
}
