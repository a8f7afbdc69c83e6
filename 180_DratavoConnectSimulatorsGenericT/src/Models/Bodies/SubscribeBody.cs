/*
 * Subscription body with an access token and a callback Uri, converted through the shared
 * serializer settings.
 */
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class SubscribeBody
    {
        [JsonPropertyName("AccessToken")]
        public string accessToken { get; set; }

        [JsonPropertyName("CallbackUrl")]
        public Uri callbackUrl { get; set; }
        
        /// <summary>
        /// JsonIgnore keeps protocol out of both reading and writing, so after FromJson it holds
        /// the enum's default until code assigns it.
        /// </summary>
        [JsonIgnore]
        public Protocol protocol { get; set; }

        public static SubscribeBody FromJson(string data) => JsonSerializer.Deserialize<SubscribeBody>(data, SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
