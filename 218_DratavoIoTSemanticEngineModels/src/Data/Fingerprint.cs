/*
 * Copies a parsed device fingerprint into a serializable form. It keeps the internal-device-id
 * flag, stores the action id as Operation, and takes the data point id of each fingerprint element
 * in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class Fingerprint : IFingerprint
    {
        [JsonConstructor]
        public Fingerprint() { }

        public Fingerprint(DeviceFingerprint fingerprint)
        {
            UseInternalDeviceId = fingerprint.useInternalDeviceId;
            Operation = fingerprint.actionId;

            // When the element list is null or empty, FingerprintElements stays null rather than
            // becoming an empty list.
            if (fingerprint.FingerprintElement != null && fingerprint.FingerprintElement.Any())
            {
                FingerprintElements = new List<string>();

                foreach(var element in fingerprint.FingerprintElement)
                {
                    FingerprintElements.Add(element.dataPointId);
                }
            }
        }
        public bool UseInternalDeviceId { get; set; }

        public string Operation { get; set; }

        public List<string> FingerprintElements { get; set; }
    }
}
