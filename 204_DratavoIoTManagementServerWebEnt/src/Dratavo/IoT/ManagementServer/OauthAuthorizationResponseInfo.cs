/*
 * Holds the result of an OAuth authorization. The access_token, refresh_token, expires_in and
 * token_type keys follow the OAuth 2.0 token response names. The API key, secret, token URI,
 * address and expiration time use camelCase keys.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer
{
    public class OauthAuthorizationResponseInfo
    {
        [JsonProperty("access_token")]
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Not nullable: when the key is absent, the value stays default(DateTimeOffset).
        /// </summary>
        [JsonProperty("expirationTime")]
        [JsonPropertyName("expirationTime")]
        public DateTimeOffset ExpirationTime { get; set; }

        [JsonProperty("refresh_token")]
        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Token lifetime in seconds, as OAuth 2.0 defines expires_in; zero when the key is absent.
        /// </summary>
        [JsonProperty("expires_in")]
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("apiKey")]
        [JsonPropertyName("apiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("apiSecret")]
        [JsonPropertyName("apiSecret")]
        public string ApiSecret { get; set; }

        [JsonProperty("tokenUri")]
        [JsonPropertyName("tokenUri")]
        public string TokenUri { get; set; }

        [JsonProperty("token_type")]
        [JsonPropertyName("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("apiIpAddress")]
        [JsonPropertyName("apiIpAddress")]
        public string ApiIpAddress { get; set; }
    }
}
