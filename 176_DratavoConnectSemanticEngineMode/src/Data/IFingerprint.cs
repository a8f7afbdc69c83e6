using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    ///     Representing the fingerprint of the device. Contains all information about the device. This defines the device
    /// </summary>
    [JsonDerivedType(typeof(Fingerprint), typeDiscriminator: "Fingerprint")]
    public interface IFingerprint
    {
        /// <summary>
        ///     Returns whether the device has to be identified only by bootstrap id or external device id
        /// </summary>
        [JsonPropertyName("useInternalDeviceId")]
        bool UseInternalDeviceId { get; set; }

        /// <summary>
        ///     Returns the method to be used to uniquely identify the device.
        /// </summary>
        [JsonPropertyName("operation")]
        string Operation { get; set; }

        /// <summary>
        ///     Returns the fingerprint elements.
        /// </summary>
        [JsonPropertyName("fingerprintElements")]
        List<string> FingerprintElements { get; set; }
    }
}
