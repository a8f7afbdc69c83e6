/*
 * Pairs certificate content with its hash, serialized under the lowercase JSON names content and
 * hash.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class CertificateToSend
    {
        [JsonPropertyName("content")]
        public string CertificateContent { get; set; }

        [JsonPropertyName("hash")]
        public string CertificateHash { get; set; }
    }
}
