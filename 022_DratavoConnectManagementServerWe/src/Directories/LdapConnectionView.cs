/*
 * Describes one LDAP directory connection as a flat JSON object whose names match under both
 * Newtonsoft.Json and System.Text.Json. It holds the server address and port, the encryption and
 * authentication modes, certificate details, the bind user name, the root container, the provider
 * type, referral behaviour, the schema and status fields. Only the nested Schema has an
 * initializer; every other member starts at its CLR default.
 */
using Newtonsoft.Json;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
	public class LdapConnectionView
	{
		#region public Properties
		[JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("server")]
        [System.Text.Json.Serialization.JsonPropertyName("server")]
        public string Server { get; set; }

        /// <summary>
        /// A plain int, so a payload without "port" leaves it at 0.
        /// </summary>
        [JsonProperty("port")]
        [System.Text.Json.Serialization.JsonPropertyName("port")]
        public int Port { get; set; }

        [JsonProperty("directoriesEncryptionType")]
        [System.Text.Json.Serialization.JsonPropertyName("directoriesEncryptionType")]
        public DirectoriesEncryptionType DirectoriesEncryptionType { get; set; }

        [JsonProperty("directoriesAuthenticationType")]
        [System.Text.Json.Serialization.JsonPropertyName("directoriesAuthenticationType")]
        public DirectoriesAuthenticationType DirectoriesAuthenticationType { get; set; }

        [JsonProperty("rootCertificateThumbprint")]
        [System.Text.Json.Serialization.JsonPropertyName("rootCertificateThumbprint")]
        public string RootCertificateThumbprint { get; set; }

        /// <summary>
        /// Nullable, so it can stay empty when no expiry date is known, unlike LastModified, which
        /// always holds a value.
        /// </summary>
        [JsonProperty("rootCertificateExpirationDate")]
        [System.Text.Json.Serialization.JsonPropertyName("rootCertificateExpirationDate")]
        public DateTimeOffset? RootCertificateExpirationDate { get; set; }

        [JsonProperty("acceptUntrustedCertificate")]
        [System.Text.Json.Serialization.JsonPropertyName("acceptUntrustedCertificate")]
        public bool AcceptUntrustedCertificate { get; set; }

        [JsonProperty("userName")]
        [System.Text.Json.Serialization.JsonPropertyName("userName")]
        public string UserName { get; set; }

        [JsonProperty("rootContainer")]
        [System.Text.Json.Serialization.JsonPropertyName("rootContainer")]
        public string RootContainer { get; set; }

        [JsonProperty("providerType")]
        [System.Text.Json.Serialization.JsonPropertyName("providerType")]
        public DirectoriesProviderType ProviderType { get; set; }

        [JsonProperty("followReferrals")]
        [System.Text.Json.Serialization.JsonPropertyName("followReferrals")]
        public bool FollowReferrals { get; set; }

        [JsonProperty("followStaticReferrals")]
        [System.Text.Json.Serialization.JsonPropertyName("followStaticReferrals")]
        public bool FollowStaticReferrals { get; set; }

        /// <summary>
        /// Starts as a new LdapSchemaView, so a payload without "schema" still yields a non-null
        /// object; an explicit null in the JSON replaces it with null.
        /// </summary>
        [JsonProperty("schema")]
        [System.Text.Json.Serialization.JsonPropertyName("schema")]
        public LdapSchemaView Schema { get; set; } = new LdapSchemaView();

        /// <summary>
        /// A Guid separate from the integer Id; it stays Guid.Empty when absent from the payload.
        /// </summary>
        [JsonProperty("directoryReferenceId")]
        [System.Text.Json.Serialization.JsonPropertyName("directoryReferenceId")]
        public Guid DirectoryReferenceId { get; set; }

        [JsonProperty("isActive")]
        [System.Text.Json.Serialization.JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Non-nullable; when missing from the JSON it stays DateTimeOffset.MinValue.
        /// </summary>
        [JsonProperty("lastModified")]
        [System.Text.Json.Serialization.JsonPropertyName("lastModified")]
        public DateTimeOffset LastModified { get; set; }

        /// <summary>
        /// Null when the key is absent or sent as null, which a plain int could not express.
        /// </summary>
        [JsonProperty("cloudLinkAgentId")]
        [System.Text.Json.Serialization.JsonPropertyName("cloudLinkAgentId")]
        public int? CloudLinkAgentId { get; set; }
        #endregion
    }
}
