/*
 * Holds one directory user's identity and profile: principal name, password expiry, name parts,
 * domain, phone, three fixed custom properties, then identifiers such as SID and distinguished
 * name plus two open-ended dictionaries. The second half repeats the fields of
 * LdapGroupPrincipalView by declaration rather than inheritance, so shared fields must be changed
 * in both classes to keep them aligned.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
{
    public class LdapUserPrincipalView
    {
        [JsonProperty("userPrincipalName")]
        [JsonPropertyName("userPrincipalName")]
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// The only date here typed as DateTime? instead of DateTimeOffset, so whether its
        /// serialized text carries an offset depends on the value's DateTimeKind; null serializes
        /// as JSON null.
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
        /// These three fixed string slots are separate from the CustomAttributes dictionary below,
        /// and the two can be filled independently.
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

        /// <summary>
        /// A string rather than System.Guid; because System is imported, the bare name Guid inside
        /// this class refers to this property, not to the type.
        /// </summary>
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

        [JsonProperty("customAttributes")]
        [JsonPropertyName("customAttributes")]
        public Dictionary<string, string> CustomAttributes { get; set; }

        /// <summary>
        /// Values deserialize as JsonElement under System.Text.Json and as primitives or JToken
        /// instances under Newtonsoft.
        /// </summary>
        [JsonProperty("extraInformation")]
        [JsonPropertyName("extraInformation")]
        public Dictionary<string, object> ExtraInformation { get; set; }
    }
}
