using Newtonsoft.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.UserEntities
{
    /// <summary>
    /// Represents a user group.
    /// </summary>
    public class UserGroupView
    {
        /// <summary>
        /// Parameterless constructor kept for JSON deserialization.
        /// </summary>
        public UserGroupView()
        {
        }

        /// <summary>
        /// roles may be null, and then RoleNames is an empty list rather than null. sg.Source must
        /// be the exact name of an IDPSource member, otherwise Enum.Parse throws.
        /// </summary>
        public UserGroupView(SecurityGroup sg, IEnumerable<string> roles)
        {
            Id = sg.Id;
            // Domain groups are shown qualified with a backslash, for example "CORP" and "Admins"
            // give "CORP\Admins". Without a domain, only the plain name is shown.
            Name = string.IsNullOrEmpty(sg.DomainName) ? sg.Name : $@"{sg.DomainName}\{sg.Name}";
            Source = (IDPSource)Enum.Parse(typeof(IDPSource), sg.Source);
            ExternalId = sg.ExternalId;
            Created = sg.Created;
            LastModified = sg.LastModified;
            LdapConnectionId = sg.LdapConnectionConfigurationId;
            DomainName = sg.DomainName;

            RoleNames = new List<string>();
            if (roles != null)
            {
                RoleNames.AddRange(roles);
            }
        }

        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("source")]
        [System.Text.Json.Serialization.JsonPropertyName("source")]
        public IDPSource Source { get; set; }

        [JsonProperty("externalId")]
        [System.Text.Json.Serialization.JsonPropertyName("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("created")]
        [System.Text.Json.Serialization.JsonPropertyName("created")]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("lastModified")]
        [System.Text.Json.Serialization.JsonPropertyName("lastModified")]
        public DateTimeOffset LastModified { get; set; }

        /// <summary>
        /// Serialized as "roles" although the property is named RoleNames.
        /// </summary>
        [JsonProperty("roles")]
        [System.Text.Json.Serialization.JsonPropertyName("roles")]
        public List<string> RoleNames { get; set; }

        // LDAP fields.
        [JsonProperty("ldapConnectionId")]
        [System.Text.Json.Serialization.JsonPropertyName("ldapConnectionId")]
        public int? LdapConnectionId { get; set; }

        /// <summary>
        /// Holds the bare domain separately, because Name may already carry it as a prefix.
        /// </summary>
        [JsonProperty("domainName")]
        [System.Text.Json.Serialization.JsonPropertyName("domainName")]
        public string DomainName { get; set; }
    }
}
