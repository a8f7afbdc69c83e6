/*
 * Maps a body of the form {"Subscribe": {"AccessToken": ..., "CallbackURL": ...}} onto an inner
 * token and callback URL. The inner names differ in casing from SubscribeBody's "CallbackUrl".
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Epson
{
    public class EpsonSubscribeBodyWrapper
    {
        [JsonPropertyName("Subscribe")]
        public EpsonSubscribeBody? EpsonSubscribeBody { get; set; }
    }

    public class EpsonSubscribeBody
    {
        [JsonPropertyName("AccessToken")]
        public string? accessToken { get; set; }

        [JsonPropertyName("CallbackURL")]
        public Uri? callbackUrl { get; set; }
    }
}
