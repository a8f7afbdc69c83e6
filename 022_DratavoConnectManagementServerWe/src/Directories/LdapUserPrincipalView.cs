/*
 * Describes one directory user as JSON: names, contact details, domain, password expiry and three
 * custom properties, plus identifiers, account data and two open-ended maps. Every property
 * carries matching Newtonsoft.Json and System.Text.Json names. The members from primaryGroupId
 * onward repeat the group principal view's names and types. They are declared separately rather
 * than inherited, so a change to one class does not reach the other.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
    public class LdapUserPrincipalView
    {
        [JsonProperty("userPrincipalName")]
        [JsonPropertyName("userPrincipalName")]
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// A nullable DateTime that stays null when absent. Unlike a DateTimeOffset it holds no
        /// offset, only a Kind.
        /// </summary>
        [JsonProperty("passwordExpiryDate")]
        [JsonPropertyName("passwordExpiryDate")]
        public DateTime? PasswordExpiryDate { get; set; }

        [JsonProperty("firstName")]
        [JsonPropertyName("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("middleName")]
        [JsonPropertyName("middleName")]
        public string MiddleName { get; set; }

        [JsonProperty("lastName")]
        [JsonPropertyName("lastName")]
        public string LastName { get; set; }

        [JsonProperty("domainName")]
        [JsonPropertyName("domainName")]
        public string DomainName { get; set; }

        [JsonProperty("phoneNumber")]
        [JsonPropertyName("phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Three fixed string slots, kept apart from the CustomAttributes map below.
        /// </summary>
        [JsonProperty("customProperty1")]
        [JsonPropertyName("customProperty1")]
        public string CustomProperty1 { get; set; }

        [JsonProperty("customProperty2")]
        [JsonPropertyName("customProperty2")]
        public string CustomProperty2 { get; set; }

        [JsonProperty("customProperty3")]
        [JsonPropertyName("customProperty3")]
        public string CustomProperty3 { get; set; }
        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }

        [JsonProperty("primaryGroupId")]
        [JsonPropertyName("primaryGroupId")]
        public string PrimaryGroupId { get; set; }

        [JsonProperty("guid")]
        [JsonPropertyName("guid")]
        public string Guid { get; set; }

        [JsonProperty("sid")]
        [JsonPropertyName("sid")]
        public string Sid { get; set; }

        [JsonProperty("distinguishedName")]
        [JsonPropertyName("distinguishedName")]
        public string DistinguishedName { get; set; }

        [JsonProperty("accountName")]
        [JsonPropertyName("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("displayName")]
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("emailAddress")]
        [JsonPropertyName("emailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Holds string values only, and a map missing from the JSON stays null rather than empty.
        /// </summary>
        [JsonProperty("customAttributes")]
        [JsonPropertyName("customAttributes")]
        public Dictionary<string, string> CustomAttributes { get; set; }

        /// <summary>
        /// Values typed object come back from JSON as serializer-specific types, such as
        /// JsonElement under System.Text.Json, rather than plain strings.
        /// </summary>
        [JsonProperty("extraInformation")]
        [JsonPropertyName("extraInformation")]
        public Dictionary<string, object> ExtraInformation { get; set; }
    }
}
