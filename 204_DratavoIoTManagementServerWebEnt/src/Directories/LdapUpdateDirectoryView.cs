/*
 * Carries writable LDAP directory settings. These are the connection fields of LdapConnectionView
 * plus the root certificate in Base64 and the bind password wrapped in a SecretView. It has no id,
 * active flag, last-modified time or directory reference id, so those cannot be set through this
 * shape. Each property has the same JSON key under Newtonsoft and System.Text.Json.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
{
    public class LdapUpdateDirectoryView
    {
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("server")]
        [JsonPropertyName("server")]
        public string Server { get; set; }

        /// <summary>
        /// A plain int, so an omitted port deserializes as 0 rather than failing.
        /// </summary>
        [JsonProperty("port")]
        [JsonPropertyName("port")]
        public int Port { get; set; }

        [JsonProperty("directoriesEncryptionType")]
        [JsonPropertyName("directoriesEncryptionType")]
        public DirectoriesEncryptionType DirectoriesEncryptionType { get; set; }

        [JsonProperty("directoriesAuthenticationType")]
        [JsonPropertyName("directoriesAuthenticationType")]
        public DirectoriesAuthenticationType DirectoriesAuthenticationType { get; set; }

        /// <summary>
        /// Raw certificate text sits beside the thumbprint and expiry below as separate properties,
        /// and nothing in this class keeps the three consistent with one another.
        /// </summary>
        [JsonProperty("rootCertificateBase64")]
        [JsonPropertyName("rootCertificateBase64")]
        public string RootCertificateBase64 { get; set; }

        [JsonProperty("rootCertificateThumbprint")]
        [JsonPropertyName("rootCertificateThumbprint")]
        public string RootCertificateThumbprint { get; set; }

        [JsonProperty("rootCertificateExpirationDate")]
        [JsonPropertyName("rootCertificateExpirationDate")]
        public DateTimeOffset? RootCertificateExpirationDate { get; set; }

        [JsonProperty("acceptUntrustedCertificate")]
        [JsonPropertyName("acceptUntrustedCertificate")]
        public bool AcceptUntrustedCertificate { get; set; }

        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Initialized to an empty SecretView, so it is non-null on a fresh instance; a JSON null
        /// for userPassword still replaces it with null.
        /// </summary>
        [JsonProperty("userPassword")]
        [JsonPropertyName("userPassword")]
        public SecretView UserPassword { get; set; } = new SecretView();

        [JsonProperty("rootContainer")]
        [JsonPropertyName("rootContainer")]
        public string RootContainer { get; set; }

        [JsonProperty("providerType")]
        [JsonPropertyName("providerType")]
        public DirectoriesProviderType ProviderType { get; set; }

        [JsonProperty("followReferrals")]
        [JsonPropertyName("followReferrals")]
        public bool FollowReferrals { get; set; }

        [JsonProperty("followStaticReferrals")]
        [JsonPropertyName("followStaticReferrals")]
        public bool FollowStaticReferrals { get; set; }

        [JsonProperty("cloudLinkAgentId")]
        [JsonPropertyName("cloudLinkAgentId")]
        public int? CloudLinkAgentId { get; set; }

        /// <summary>
        /// Non-null on construction but with null dictionaries inside, the same as
        /// LdapConnectionView.
        /// </summary>
        [JsonProperty("schema")]
        [JsonPropertyName("schema")]
        public LdapSchemaView Schema { get; set; } = new LdapSchemaView();
    }
}
