/*
 * Wraps the subscription reply body under the JSON key "success", so the body stays null when that
 * key is absent.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class ChannelSubscriberResponseRoot
    {
        [JsonPropertyName("success")]
        public ChannelSubscriberResponseBody ChannelSubscriberResponseBody { get; set; }
    }
}
