/*
 * Holds the token endpoint's reply, with the JSON keys mapped by JsonPropertyName. ExpiresIn is in
 * seconds; minus 30 seconds, it decides when the client fetches a new token.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.XsightIntegration {
    
    class Token {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [JsonPropertyName("token_type")]
        public string TokenType { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonPropertyName("scope")]
        public string Scope { get; set; }
    }
}
