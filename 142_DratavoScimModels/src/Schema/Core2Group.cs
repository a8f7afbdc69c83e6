/*
 * Models the group resource as a display name and a member list, each bound to its JSON key by
 * Newtonsoft.Json. The constructor ties the instance to the group URN and starts with an empty
 * extension dictionary. Reading ResourceDefinition builds a new ExtendedResourceDefinition each
 * time. That definition takes every extended type from ResourceFactory whose base schema is the
 * group URN.
 */
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dratavo.Scim.Models.Schema
{
  [ScimType(Id = "urn:ietf:params:scim:schemas:core:2.0:Group", Name = "Group", Description = "Group Schema")]
  public sealed class Core2Group : Resource
  {
    public Core2Group()
       : base("urn:ietf:params:scim:schemas:core:2.0:Group")
    {
      // Starting with an empty dictionary rather than null means code that adds or looks up
      // extensions needs no null check.
      this.CustomExtension = new Dictionary<string, ResourceExtension>();
      this.AddSchema("urn:ietf:params:scim:schemas:core:2.0:Group");
    }

    [Description("Name of the group")]
    [JsonProperty(PropertyName = "displayName")]
    public string DisplayName { get; set; }

    [Description("A list of members of the Group")]
    [JsonProperty(PropertyName = "members")]
    public IEnumerable<GroupMember> Members { get; set; }

    [Description("Resource metadata")]
    [JsonProperty(PropertyName = "meta")]
    public override Metadata Metadata { get; } = new ResourceMetadata { ResourceType = "Group" };

    [JsonIgnore]
    public override ResourceTypeDefinition ResourceDefinition => this.GetResourceDefinition();

    private ExtendedResourceDefinition GetResourceDefinition()
    {
      ExtendedResourceDefinition resourceDefinition = new ExtendedResourceDefinition(
         "Group",
         "Group",
         "urn:ietf:params:scim:schemas:core:2.0:Group",
         "/Groups",
         "Manage groups");

      // The match is an exact string comparison. For example, an extension type whose base
      // identifier is the user URN is left out here.
      var extendedResourceTypes = ResourceFactory.GetExtendedResourceTypes().Where(x => x.BaseResourceSchemaIdentifier == "urn:ietf:params:scim:schemas:core:2.0:Group");
      foreach (var resourceType in extendedResourceTypes)
      {
        resourceDefinition.AddSchemaExtension(new SchemaExtensionDefinition
        {
          Schema = resourceType.SchemaIdentifier,
          Required = true
        });
      }

      return resourceDefinition;
    }
  }
}
