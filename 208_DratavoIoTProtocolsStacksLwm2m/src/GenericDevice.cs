using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class GenericDevice
    {
        public GenericDevice(string deviceId, string deviceType)
        {
            Id = deviceId;
            Type = deviceType;
        }

        [JsonProperty("id")]
        public string Id { get; protected set; }
        [JsonProperty("type")]
        public string Type { get; protected set; }
    }
}
