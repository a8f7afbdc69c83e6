/*
 * Holds an OAuth-style token response and requests new ones from a token endpoint by form post,
 * using either a refresh token or a user name and password. GetToken posts the grant, and on
 * success NewInstance deserializes the JSON body and derives a local expiry from expires_in, which
 * IsExpired compares with the current UTC time.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;

namespace Dratavo.Connect.Common
{
    public class WebToken
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        [JsonPropertyName("expires")]
        private DateTime Expires;

        public static WebToken NewInstance(string tokenJson)
        {
            var value = JsonSerializer.Deserialize<WebToken>(tokenJson);
            // Expiry falls ten seconds before the server's lifetime ends: expires_in 3600 gives
            // UtcNow plus 3590 seconds, while expires_in 5 gives a time already past, so IsExpired
            // is true at once.
            value.Expires = DateTime.UtcNow.AddSeconds(value.ExpiresIn - 10); // a little safety margin
            return value;
        }

        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [JsonPropertyName("token_type")]
        public string TokenType { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Computed on each read; a token created without NewInstance keeps the default Expires,
        /// which is always in the past, so it reads as expired.
        /// </summary>
        [JsonPropertyName("isExpired")]
        public bool IsExpired => DateTime.UtcNow >= Expires;

        /// <summary>
        /// Returns a new token and leaves this instance unchanged; a non-blank refreshToken selects
        /// the refresh grant, and the user name and password are then not sent.
        /// </summary>
        public async Task<WebToken> GetToken(HttpClient client, string endpoint, string userName, string password, string clientId, string clientSecret, string refreshToken)
        {
            List<KeyValuePair<string, string>> values;
            if (!string.IsNullOrWhiteSpace(refreshToken))
            {
                values = new()
                    {
                        new("refresh_token", refreshToken),
                        new("grant_type", "refresh_token"),
                        new("client_id", clientId),
                        new("client_secret", clientSecret)
                    };
            }
            else
            {
                values = new()
                    {
                        new("username", userName),
                        new("password", password),
                        new("grant_type", "password"),
                        new("client_id", clientId),
                        new("client_secret", clientSecret)
                    };
            }

            HttpContent body = new FormUrlEncodedContent(values);
            body.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            var response = await client.PostAsync(endpoint, body).ConfigureAwait(false);
            Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", response.StatusCode, response.ReasonPhrase);
            // A failed status or empty body yields null rather than an exception, so callers must
            // check for null; network errors from PostAsync still propagate.
            if (!response.IsSuccessStatusCode)
            {
                Log.Error("Failed response. {ResponseReasonPhrase}", response.ReasonPhrase);
                return null;
            }

            var tokenJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(tokenJson))
            {
                return null;
            }

            var value = NewInstance(tokenJson);
            Log.Debug("Token received from {Endpoint}. expires in {WebTokenExpiresIn}", endpoint, value.ExpiresIn);
            return value;
        }
    }
}
