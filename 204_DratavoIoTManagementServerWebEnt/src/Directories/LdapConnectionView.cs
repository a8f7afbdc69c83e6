/*
 * Describes one LDAP connection: server and port, encryption and authentication choices, root
 * certificate thumbprint and expiry, bind user name, search root, provider type, referral flags,
 * activity state and attribute schema. Each property carries a Newtonsoft and a System.Text.Json
 * name attribute with the same camelCase key, so the wire format is the same whichever serializer
 * handles it. Unlike LdapUpdateDirectoryView, it has no password or Base64 certificate field.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
{
    public class LdapConnectionView
    {
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("server")]
        [JsonPropertyName("server")]
        public string Server { get; set; }

        [JsonProperty("port")]
        [JsonPropertyName("port")]
        public int Port { get; set; }

        [JsonProperty("directoriesEncryptionType")]
        [JsonPropertyName("directoriesEncryptionType")]
        public DirectoriesEncryptionType DirectoriesEncryptionType { get; set; }

        [JsonProperty("directoriesAuthenticationType")]
        [JsonPropertyName("directoriesAuthenticationType")]
        public DirectoriesAuthenticationType DirectoriesAuthenticationType { get; set; }

        [JsonProperty("rootCertificateThumbprint")]
        [JsonPropertyName("rootCertificateThumbprint")]
        public string RootCertificateThumbprint { get; set; }

        /// <summary>
        /// Nullable, so when unset it serializes as JSON null rather than as
        /// DateTimeOffset.MinValue.
        /// </summary>
        [JsonProperty("rootCertificateExpirationDate")]
        [JsonPropertyName("rootCertificateExpirationDate")]
        public DateTimeOffset? RootCertificateExpirationDate { get; set; }

        [JsonProperty("acceptUntrustedCertificate")]
        [JsonPropertyName("acceptUntrustedCertificate")]
        public bool AcceptUntrustedCertificate { get; set; }

        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }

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

        [JsonProperty("directoryReferenceId")]
        [JsonPropertyName("directoryReferenceId")]
        public Guid DirectoryReferenceId { get; set; }

        [JsonProperty("isActive")]
        [JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Not nullable, so an instance that never has it assigned serializes
        /// default(DateTimeOffset), the year-1 minimum, rather than null.
        /// </summary>
        [JsonProperty("lastModified")]
        [JsonPropertyName("lastModified")]
        public DateTimeOffset LastModified { get; set; }

        /// <summary>
        /// Nullable, so null is serialized as JSON null and stays distinct from an id of 0.
        /// </summary>
        [JsonProperty("cloudLinkAgentId")]
        [JsonPropertyName("cloudLinkAgentId")]
        public int? CloudLinkAgentId { get; set; }

        /// <summary>
        /// Created eagerly, so Schema is non-null on a new instance, but the three dictionaries
        /// inside it start null; a payload with "schema": null still replaces it with null.
        /// </summary>
        [JsonProperty("schema")]
        [JsonPropertyName("schema")]
        public LdapSchemaView Schema { get; set; } = new LdapSchemaView();
    }
}
