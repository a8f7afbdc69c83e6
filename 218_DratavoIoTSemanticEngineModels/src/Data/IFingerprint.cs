/*
 * Fingerprint contract with fixed camelCase JSON property names. Polymorphic JSON writes and reads
 * a Fingerprint, using its type name as the discriminator.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    [JsonDerivedType(typeof(Fingerprint), typeDiscriminator: nameof(Fingerprint))]
    public interface IFingerprint
    {
        [JsonPropertyName("useInternalDeviceId")]
        bool UseInternalDeviceId { get; set; }

        [JsonPropertyName("operation")]
        string Operation { get; set; }

        [JsonPropertyName("fingerprintElements")]
        List<string> FingerprintElements { get; set; }
    }
}
