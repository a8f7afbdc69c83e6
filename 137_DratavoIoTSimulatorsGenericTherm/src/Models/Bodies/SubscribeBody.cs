/*
 * Subscription request holding an access token and a callback URL. The protocol travels outside
 * the JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class SubscribeBody
    {
        [JsonPropertyName("AccessToken")]
        public string? accessToken { get; set; }

        [JsonPropertyName("CallbackUrl")]
        public Uri? callbackUrl { get; set; }

        /// <summary>
        /// JsonIgnore keeps this property out of both reading and writing, so after FromJson it
        /// holds the enum default until code assigns it.
        /// </summary>
        [JsonIgnore]
        public Protocol protocol { get; set; }

        public static SubscribeBody? FromJson(string data) => JsonSerializer.Deserialize<SubscribeBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
