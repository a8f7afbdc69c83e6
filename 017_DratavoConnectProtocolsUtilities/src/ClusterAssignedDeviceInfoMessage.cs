/*
 * Carries a set of device identifiers to remove and serializes itself to JSON with the shared
 * default options. Because it is a set, duplicate identifiers collapse into one.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class ClusterAssignedDeviceInfoMessage
    {
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
        public HashSet<string> DevicesToRemove { get; set; } = new HashSet<string>();

        [JsonConstructor]
        public ClusterAssignedDeviceInfoMessage() { }

        public ClusterAssignedDeviceInfoMessage(HashSet<string> devicesToRemove)
        {
            // The passed set is stored as it is, so a null argument replaces the default empty set
            // with null.
            DevicesToRemove = devicesToRemove;
        }

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, JsonSerializerOptions);
        }
    }
}
