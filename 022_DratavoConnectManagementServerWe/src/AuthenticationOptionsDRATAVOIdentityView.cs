using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Whether sign-in through DRATAVO Identity is on.
    /// </summary>
    public class AuthenticationOptionsDRATAVOIdentityView
    {
        [JsonProperty("enabled")]
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }
    }
}
