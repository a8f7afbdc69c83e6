/*
 * Base type for JSON messages: Json.NET maps the device ID, device type, message ID and
 * transaction ID to the short keys did, dpid, mid and trid.
 */
using Dratavo.IoT.Protocols.Stacks.Lwm2m;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public abstract class Message
    {
        [JsonProperty(PropertyName = "did")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "dpid")]
        public string DeviceType { get; set; }

        [JsonProperty(PropertyName = "mid")]
        public string MessageId { get; set; }

        [JsonProperty(PropertyName = "trid")]
        public uint TransactionId { get; set; }
    }
}
