/*
 * Holds a device's id and type and serializes them as the JSON fields "id" and "type", which
 * become the Resource of the device's Connected state message.
 */
using Newtonsoft.Json;
namespace Dratavo.IoT.Simulators.Mqtt.Printers.Helpers
{
    public class DeviceInfo
    {
        [JsonProperty("id")]
        public string Id { get; protected set; }
        [JsonProperty("type")]
        public string Type { get; protected set; }
        public DeviceInfo(string deviceId, string deviceType)
        {
            this.Id = deviceId;
            this.Type = deviceType;
        }
    }
}
