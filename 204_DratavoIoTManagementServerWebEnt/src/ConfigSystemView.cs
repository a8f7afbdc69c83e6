/*
 * Groups the whole configuration into one JSON object: the cluster entry plus lists of the
 * encryption key, database and certificate views defined alongside it.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ConfigSystemView
	{
        [JsonProperty("msClusterInfo")]
        [JsonPropertyName("msClusterInfo")]
        public ConfigMsClusterView MsClusterInfo { get; set; }

        /// <summary>
        /// The collections are plain IEnumerable properties with no initializer, so each is null
        /// until set.
        /// </summary>
        [JsonProperty("encryptionKeys")]
        [JsonPropertyName("encryptionKeys")]
        public IEnumerable<ConfigEncryptionKeyView> EncryptionKeys { get; set; }

        [JsonProperty("databases")]
        [JsonPropertyName("databases")]
        public IEnumerable<ConfigDatabaseView> Databases { get; set; }

        [JsonProperty("certificates")]
        [JsonPropertyName("certificates")]
        public IEnumerable<ConfigCertificateView> Certificates { get; set; }
    }
}
