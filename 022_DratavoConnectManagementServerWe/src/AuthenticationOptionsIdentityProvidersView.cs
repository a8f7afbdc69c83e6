using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Whether sign-in through an outside identity provider is on, and which one.
    /// </summary>
    public class AuthenticationOptionsIdentityProvidersView
    {
        [JsonProperty("enabled")]
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("identityProviderId")]
        [JsonPropertyName("identityProviderId")]
        public int? IdentityProviderId { get; set; }
    }
}
