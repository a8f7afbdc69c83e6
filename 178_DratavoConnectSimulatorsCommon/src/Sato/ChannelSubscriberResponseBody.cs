/*
 * JSON body of a channel-subscription reply, holding a subscriber id and a message, both null
 * unless set.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class ChannelSubscriberResponseBody
    {

        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; set; }

        [JsonPropertyName("msg")]
        public string Message { get; set; }
    }
}
