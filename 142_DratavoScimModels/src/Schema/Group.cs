using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// A group in SCIM serves as a container for a set of users and nested groups.
    /// The Group schema provides a mechanism for expressing groups, which usually define sets of users for a common purpose (e.g., to assign permissions) and/or groups of other objects.  
    /// https://tools.ietf.org/html/rfc7643#section-4.2
    /// </summary>
    [ScimType(Id = "urn:ietf:params:scim:schemas:core:2.0:Group", Name = "Group", Description = "Group Schema")]
    public sealed class Group : Resource
    {
        /// <summary>
        /// Constructor to set the schema.
        /// </summary>
        public Group() : base("urn:ietf:params:scim:schemas:core:2.0:Group")
        {
            // Group and User create the extension dictionary in their constructors; Role does not,
            // so its CustomExtension stays null.
            CustomExtension = new Dictionary<string, ResourceExtension>();
            // The base constructor does not fill "schemas"; without this call a serialized group
            // would carry no schema URI.
            AddSchema("urn:ietf:params:scim:schemas:core:2.0:Group");
        }

        /// <summary>
        /// A human-readable name for the Group.
        /// </summary>
        [Description("Name of the group")]
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>A list of members of the Group. This value SHALL be omitted when an empty group is returned.</summary>
        [Description("A list of members of the Group")]
        [JsonProperty(PropertyName = "members")]
        public IEnumerable<GroupMember> Members { get; set; }

        /// <summary>
        /// Resource metadata.
        /// </summary>
        [Description("Resource metadata")]
        [JsonProperty(PropertyName = "meta")]
        public override Metadata Metadata { get; } = new ResourceMetadata { ResourceType = "Group" };

        /// <summary>
        /// Resource Definition of the resource.
        /// </summary>
        [JsonIgnore]
        public override ResourceTypeDefinition ResourceDefinition => GetResourceDefinition();

        /// <summary>
        /// Populate extended schema to resource definition.
        /// </summary>
        /// <returns>Resource which supports the schema identifier.</returns>
        private ExtendedResourceDefinition GetResourceDefinition()
        {
            // A new definition is built on every read of ResourceDefinition, so it always reflects
            // the extensions registered in ResourceFactory at that moment.
            var definition = new ExtendedResourceDefinition("Group", "Group", 
                "urn:ietf:params:scim:schemas:core:2.0:Group", "/Groups", "Manage groups");

            // Only extensions whose base schema equals the group schema identifier are included;
            // extensions registered for other resources are skipped.
            foreach (var item in ResourceFactory.GetExtendedResourceTypes().Where(x => x.BaseResourceSchemaIdentifier == SchemaIdentifier))
            {
                // Every matching extension is marked as required; the registry carries no optional
                // flag.
                definition.AddSchemaExtension(new SchemaExtensionDefinition { Schema = item.SchemaIdentifier, Required = true });
            }

            return definition;
        }
    }
}
