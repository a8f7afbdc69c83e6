/*
 * Carries a certificate's text and hash, serialized to JSON under the keys "content" and "hash".
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Utilities.PACommon;

public class CertificateToSend
{
    [JsonPropertyName("content")]
    public string CertificateContent { get; set; }

    [JsonPropertyName("hash")]
    public string CertificateHash { get; set; }
}
