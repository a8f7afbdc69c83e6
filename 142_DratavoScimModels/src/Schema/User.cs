using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// User schema contains common attribute to all SCIM users.
    /// </summary>
    [ScimType(Id = "urn:ietf:params:scim:schemas:core:2.0:User", Name = "User", Description = "User Schema")]
    public sealed class User : Resource
    {
        /// <summary>
        /// Constructor containing the schema identifier. 
        /// </summary>
        public User() : base("urn:ietf:params:scim:schemas:core:2.0:User")
        {
            // Extensions are kept in this dictionary, which is not serialized; only unmapped JSON
            // members go into CustomAttributes.
            CustomExtension = new Dictionary<string, ResourceExtension>();
            // The core user schema is added to "schemas" here, and each extension is expected to
            // add its own.
            AddSchema("urn:ietf:params:scim:schemas:core:2.0:User");
        }

        /// <summary>
        /// Unique identifier for the User.
        /// </summary>
        [Description("Unique identifier for the User.")]
        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }

        /// <summary>
        /// The components of the user's real name.
        /// </summary>
        [Description("The components of the user's real name.")]
        [JsonProperty(PropertyName = "name")]
        public UserName Name { get; set; }

        /// <summary>
        /// User Nickname.
        /// </summary>
        [Description("User Nickname.")]
        [JsonProperty(PropertyName = "nickName")]
        public string NickName { get; set; }

        /// <summary>
        /// User profile url.
        /// </summary>
        [Description("User profile url.")]
        [JsonProperty(PropertyName = "profileUrl")]
        public Uri ProfileUrl { get; set; }

        /// <summary>
        /// User Title.
        /// </summary>
        [Description("User Title.")]
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// UserType like 'Internal', External, which is used to identify the relationship between the organization and the user.
        /// </summary>
        [Description("UserType like 'Internal', External, which is used to identify the relationship between the organization and the user.")]
        [JsonProperty(PropertyName = "userType")]
        public string UserType { get; set; }

        /// <summary>
        /// User preferred written or spoken language.
        /// </summary>
        [Description("User preferred written or spoken language.")]
        [JsonProperty(PropertyName = "preferredLanguage")]
        public string PreferredLanguage { get; set; }

        /// <summary>
        /// Used to indicate the User’s default location.
        /// </summary>
        [Description("Used to indicate the User’s default location.")]
        [JsonProperty(PropertyName = "locale")]
        public string Locale { get; set; }

        /// <summary>
        /// The user's timezone.
        /// </summary>
        [Description("The user's timezone.")]
        [JsonProperty(PropertyName = "timezone")]
        public string Timezone { get; set; }

        /// <summary>
        /// List of phone numbers for the user.
        /// </summary>
        [Description("List of phone numbers for the user.")]
        [JsonProperty(PropertyName = "phoneNumbers")]
        public IEnumerable<TypeValueAttribute> PhoneNumbers { get; set; }

        /// <summary>
        /// Instant messaging addresses for the user.
        /// </summary>
        [Description("Instant messaging addresses for the user.")]
        [JsonProperty(PropertyName = "ims")]
        public IEnumerable<TypeValueAttribute> Ims { get; set; }

        /// <summary>
        /// URLs of photos of the User.
        /// </summary>
        [Description("URLs of photos of the User.")]
        [JsonProperty(PropertyName = "photos")]
        public IEnumerable<TypeValueAttribute> Photos { get; set; }

        /// <summary>
        /// Physical mailing addresses for this User
        /// </summary>
        [Description("Physical mailing addresses for this User")]
        [JsonProperty(PropertyName = "addresses")]
        public IEnumerable<Address> Addresses { get; set; }

        /// <summary>
        /// Email addresses of the user.
        /// </summary>
        [Description("Email addresses of the user.")]
        [JsonProperty(PropertyName = "emails")]
        public IEnumerable<Email> Emails { get; set; }

        /// <summary>
        /// Assigned roles of the user.
        /// </summary>
        [Description("Assigned roles of the user.")]
        [JsonProperty(PropertyName = "roles")]
        public IEnumerable<UserRole> Roles { get; set; }

        /// <summary>
        /// Indicates user is active or not.
        /// </summary>
        [Description("Indicates user is active or not.")]
        [DefaultValue(true)]
        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// A list of groups to which user belongs.
        /// </summary>
        [Description("A list of groups to which user belongs.")]
        [JsonProperty(PropertyName = "groups")]
        public IEnumerable<UserGroup> Groups { get; set; }

        /// <summary>
        /// Resource Metadata.
        /// </summary>
        [Description("Resource Metadata")]
        [JsonProperty(PropertyName = "meta")]
        public override Metadata Metadata { get; } = new ResourceMetadata { ResourceType = "User" };

        /// <summary>
        /// Resource definition.
        /// </summary>
        [JsonIgnore]
        public override ResourceTypeDefinition ResourceDefinition => GetResourceDefinition();

        /// <summary>
        /// Populate extended schema to resource definition.
        /// </summary>
        /// <returns>Resource which supports the schema identifier.</returns>
        private ExtendedResourceDefinition GetResourceDefinition()
        {
            // A new definition is built on each read, so it reflects only the extensions
            // registered when it is read.
            var definition = new ExtendedResourceDefinition("User", "User", "urn:ietf:params:scim:schemas:core:2.0:User", "/Users", "Manage users");

            // The filter compares against this instance's schema identifier, which is always the
            // core user schema.
            foreach (var item in ResourceFactory.GetExtendedResourceTypes().Where(x => x.BaseResourceSchemaIdentifier == SchemaIdentifier))
            {
                // Every registered user extension, including the enterprise extension once
                // registered, is listed as required.
                definition.AddSchemaExtension(new SchemaExtensionDefinition { Schema = item.SchemaIdentifier, Required = true });
            }

            // The base type is returned, but the object is an ExtendedResourceDefinition, so
            // "schemaExtensions" is still written when it is serialized.
            return definition;
        }
    }
}
