using Newtonsoft.Json;

namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// Tokens returned by the token endpoint of the identity provider (OAuth 2.0 field names).
    /// </summary>
    public class AccessAndRefreshTokens
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
