/*
 * Holds how a device is identified: the identifying operation, whether the internal device id is
 * used, and the data point ids that make up the fingerprint.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    public class Fingerprint : IFingerprint
    {
        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public Fingerprint()
        {
        }

        public Fingerprint(DeviceFingerprint fingerprint)
        {
            UseInternalDeviceId = fingerprint.useInternalDeviceId;
            Operation = fingerprint.actionId;
            // FingerprintElements stays null, not empty, when the source has no elements, so
            // readers must handle null.
            if (fingerprint.FingerprintElement != null && fingerprint.FingerprintElement.Any())
            {
                FingerprintElements = [];
                foreach (var element in fingerprint.FingerprintElement)
                {
                    // Only each element's data point id is kept.
                    FingerprintElements.Add(element.dataPointId);
                }
            }
        }

        public bool UseInternalDeviceId { get; set; }
        public string Operation { get; set; }
        public List<string> FingerprintElements { get; set; }
    }
}
