/*
 * Subscription body nested under a Subscribe object, with an access token and a callback Uri whose
 * JSON name is spelled CallbackURL.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    public class EpsonSubscribeBodyWrapper
    {
        [JsonPropertyName("Subscribe")]
        public EpsonSubscribeBody EpsonSubscribeBody { get; set; }
    }

    public class EpsonSubscribeBody
    {
        [JsonPropertyName("AccessToken")]
        public string accessToken { get; set; }

        [JsonPropertyName("CallbackURL")]
        public Uri callbackUrl { get; set; }
    }
}
