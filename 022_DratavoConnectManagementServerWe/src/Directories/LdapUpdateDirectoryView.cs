/*
 * Carries the settings sent to update a directory connection: server and port, encryption and
 * authentication types, root certificate data, bind user name and secret, root container,
 * attribute schema, provider type, referral flags and an optional agent ID. Each property has
 * matching Newtonsoft.Json and System.Text.Json names, so either serializer reads the same body.
 */
using Newtonsoft.Json;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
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
        /// This is a non-nullable int, so a body without a port gives 0 rather than null.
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

        [JsonProperty("rootCertificateBase64")]
        [JsonPropertyName("rootCertificateBase64")]
        public string RootCertificateBase64 { get; set; }

        [JsonProperty("rootCertificateThumbprint")]
        [JsonPropertyName("rootCertificateThumbprint")]
        public string RootCertificateThumbprint { get; set; }

        /// <summary>
        /// Nullable, so it stays null when no expiration date is sent. As a DateTimeOffset it keeps
        /// the offset given in the JSON.
        /// </summary>
        [JsonProperty("rootCertificateExpirationDate")]
        [JsonPropertyName("rootCertificateExpirationDate")]
        public DateTimeOffset? RootCertificateExpirationDate { get; set; }

        /// <summary>
        /// When absent from the body, this flag and both referral flags read as false.
        /// </summary>
        [JsonProperty("acceptUntrustedCertificate")]
        [JsonPropertyName("acceptUntrustedCertificate")]
        public bool AcceptUntrustedCertificate { get; set; }

        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Initialized, so a new object or a body that leaves this field out still has a
        /// SecretView. An explicit JSON null replaces it.
        /// </summary>
        [JsonProperty("userPassword")]
        [JsonPropertyName("userPassword")]
        public SecretView UserPassword { get; set; } = new SecretView();

        [JsonProperty("rootContainer")]
        [JsonPropertyName("rootContainer")]
        public string RootContainer { get; set; }

        /// <summary>
        /// Likewise not null unless sent as null, though the three maps inside it start out null.
        /// </summary>
        [JsonProperty("schema")]
        [JsonPropertyName("schema")]
        public LdapSchemaView Schema { get; set; } = new LdapSchemaView();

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
    }
}
