/*
 * Carries a set of device ids to remove and serializes it to JSON, leaving out null properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class ClusterAssignedDeviceInfoMessage
    {
        /// <summary>
        /// Shared by all instances; with NullValueHandling.Ignore, a null DevicesToRemove is
        /// omitted from the JSON instead of being written as null.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettingsNullIgnore = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Being a set, it keeps each device id once even if added repeatedly.
        /// </summary>
        public HashSet<string> DevicesToRemove { get; set; } = new HashSet<string>();

        [JsonConstructor]
        public ClusterAssignedDeviceInfoMessage()
        {
        }

        public ClusterAssignedDeviceInfoMessage(HashSet<string> devicesToRemove)
        {
            DevicesToRemove = devicesToRemove;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, JsonSerializerSettingsNullIgnore);
        }
    }
}
