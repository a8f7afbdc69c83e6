/*
 * Pairs an encryption key string with the purpose it serves, serialized under the same keys by
 * both JSON libraries.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ConfigEncryptionKeyView
	{
        [JsonProperty("purpose")]
        [JsonPropertyName("purpose")]
		public ConfigEncryptionKeyPurposes Purpose { get; set; }

		[JsonProperty("key")]
		[JsonPropertyName("key")]
		public string Key { get; set; }
	}
}
