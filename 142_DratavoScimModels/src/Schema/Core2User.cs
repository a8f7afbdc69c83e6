/*
 * Models the user resource: identity, name and contact details, preferences, multi-valued lists
 * and group membership, each bound to its JSON key by Newtonsoft.Json. The constructor passes the
 * user URN to the base class and to AddSchema. It also gives every instance an empty extension
 * dictionary. ResourceDefinition is not stored. Each read builds a new ExtendedResourceDefinition
 * for the /Users endpoint. That definition takes whichever extended types ResourceFactory returns
 * at that moment whose base schema is the user URN. Metadata is fixed per instance and tagged
 * User.
 */
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dratavo.Scim.Models.Schema
{
  [ScimType(Id = "urn:ietf:params:scim:schemas:core:2.0:User", Name = "User", Description = "User Schema")]
  public sealed class Core2User : Resource
  {
    public Core2User()
      : base("urn:ietf:params:scim:schemas:core:2.0:User")
    {
      // An empty dictionary, not null, is created here, so extension handling can add to it
      // directly after construction.
      this.CustomExtension = new Dictionary<string, ResourceExtension>();
      this.AddSchema("urn:ietf:params:scim:schemas:core:2.0:User");
    }

    [Description("Unique identifier for the User.")]
    [JsonProperty(PropertyName = "userName")]
    public string UserName { get; set; }

    [Description("The components of the user's real name.")]
    [JsonProperty(PropertyName = "name")]
    public UserName Name { get; set; }

    [Description("User Nickname.")]
    [JsonProperty(PropertyName = "nickName")]
    public string NickName { get; set; }

    [Description("User profile url.")]
    [JsonProperty(PropertyName = "profileUrl")]
    public Uri ProfileUrl { get; set; }

    [Description("User Title.")]
    [JsonProperty(PropertyName = "title")]
    public string Title { get; set; }

    [Description("UserType like 'Internal', External, which is used to identify the relationship between the organization and the user.")]
    [JsonProperty(PropertyName = "userType")]
    public string UserType { get; set; }

    [Description("User preferred written or spoken language.")]
    [JsonProperty(PropertyName = "preferredLanguage")]
    public string PreferredLanguage { get; set; }

    [Description("Used to indicate the User’s default location.")]
    [JsonProperty(PropertyName = "locale")]
    public string Locale { get; set; }

    [Description("The user's timezone.")]
    [JsonProperty(PropertyName = "timezone")]
    public string Timezone { get; set; }

    [Description("List of phone numbers for the user.")]
    [JsonProperty(PropertyName = "phoneNumbers")]
    public IEnumerable<TypeValueAttribute> PhoneNumbers { get; set; }

    [Description("Instant messaging addresses for the user.")]
    [JsonProperty(PropertyName = "ims")]
    public IEnumerable<TypeValueAttribute> Ims { get; set; }

    [Description("URLs of photos of the User.")]
    [JsonProperty(PropertyName = "photos")]
    public IEnumerable<TypeValueAttribute> Photos { get; set; }

    [Description("Physical mailing addresses for this User")]
    [JsonProperty(PropertyName = "addresses")]
    public IEnumerable<Address> Addresses { get; set; }

    [Description("Email addresses of the user.")]
    [JsonProperty(PropertyName = "emails")]
    public IEnumerable<Email> Emails { get; set; }

    [Description("Assigned roles of the user.")]
    [JsonProperty(PropertyName = "roles")]
    public IEnumerable<UserRole> Roles { get; set; }

    [DefaultValue(true)]
    [Description("Indicates user is active or not.")]
    [JsonProperty(PropertyName = "active")]
    public bool Active { get; set; }

    [Description("A list of groups to which user belongs.")]
    [JsonProperty(PropertyName = "groups")]
    public IEnumerable<UserGroup> Groups { get; set; }

    [Description("Resource Metadata")]
    [JsonProperty(PropertyName = "meta")]
    public override Metadata Metadata { get; } = new ResourceMetadata { ResourceType = "User" };

    [JsonIgnore]
    public override ResourceTypeDefinition ResourceDefinition => this.GetResourceDefinition();

    private ExtendedResourceDefinition GetResourceDefinition()
    {
      ExtendedResourceDefinition resourceDefinition = new ExtendedResourceDefinition(
         "User",
         "User",
         "urn:ietf:params:scim:schemas:core:2.0:User",
         "/Users",
         "Manage users");

      // Only exact matches on the user URN pass. With one extension type based on the user URN and
      // one on the group URN, only the first is added.
      var extendedResourceTypes = ResourceFactory.GetExtendedResourceTypes().Where(x => x.BaseResourceSchemaIdentifier == "urn:ietf:params:scim:schemas:core:2.0:User");
      foreach (var resourceType in extendedResourceTypes)
      {
        // Every matching extension is added with Required set to true. No step here adds an
        // optional extension.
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
