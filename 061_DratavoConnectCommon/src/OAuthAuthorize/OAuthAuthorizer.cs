/*
 * Obtains and refreshes an OAuth access token through a token endpoint and keeps it in static
 * state shared by the whole process. One of the two sign-in methods must run first, because each
 * stores the HttpClient, client id, secret and endpoint that RefreshTokenAsync later reuses. All
 * three methods build form parameters and pass them to UpdateTokenAsync, which posts them and
 * stores the access token, refresh token and lifetime. Callers read AccessToken and use
 * IsTokenExpired to decide when to call RefreshTokenAsync.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.OAuthAuthorize
{
    public static class OAuthAuthorizer
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(OAuthAuthorizer));

        /// <summary>
        /// Body of the token endpoint's response; its properties bind to the snake_case JSON names.
        /// </summary>
        private class Token
        {
            [JsonPropertyName("access_token")]
            public string AccessToken { get; set; }

            [JsonPropertyName("token_type")]
            public string TokenType { get; set; }

            [JsonPropertyName("expires_in")]
            public int ExpiresIn { get; set; }

            [JsonPropertyName("refresh_token")]
            public string RefreshToken { get; set; }
        }

        public static string AccessToken { get; private set; } = null;

        private const string tokenEndpoint = "token";
        private const string grantTypePassword = "password";
        private const string grantTypeRefresh = "refresh_token";
        private const string grantTypeClientCredentials = "client_credentials";
        private const int expiryErrorMarginInSeconds = 10;

        private static HttpClient httpClient;
        private static string authUri;
        private static string authClientId;
        private static string authClientSecret;
        private static DateTime tokenLastUpdated;
        private static string refreshToken;
        private static int tokenExpiryInSeconds;

        public static async Task SignInAsync(HttpClient client, string baseUrl, string username, string password,
            string clientId, string clientSecret = null, CancellationToken cancellationToken = default)
        {
            httpClient = client;
            authClientId = clientId;
            authClientSecret = clientSecret;

            // This is plain concatenation, so baseUrl needs its trailing slash: a base ending in
            // /auth/ gives /auth/token, while /auth gives /authtoken.
            authUri = baseUrl + tokenEndpoint;

            var tokenUpdateParameters = new Dictionary<string, string>
            {
                [grantTypePassword] = password,
                ["username"] = username,
                ["grant_type"] = grantTypePassword,
                ["client_id"] = authClientId
            };

            // The secret is added only when one is given, so a sign-in can use the client id
            // alone.
            if (authClientSecret != null)
            {
                tokenUpdateParameters["client_secret"] = authClientSecret;
            }

            await UpdateTokenAsync(httpClient, authUri, tokenUpdateParameters, cancellationToken).ConfigureAwait(false);
        }

        public static async Task SignInClientCredentialFlowAsync(HttpClient client, string baseUrl,
            string clientId, string clientSecret, CancellationToken cancellationToken = default)
        {
            httpClient = client;
            authClientId = clientId;
            authClientSecret = clientSecret;

            authUri = baseUrl + tokenEndpoint;

            var tokenUpdateParameters = new Dictionary<string, string>
            {
                ["grant_type"] = grantTypeClientCredentials,
                ["client_id"] = authClientId
            };

            if (authClientSecret != null)
            {
                tokenUpdateParameters["client_secret"] = authClientSecret;
            }

            await UpdateTokenAsync(httpClient, authUri, tokenUpdateParameters, cancellationToken).ConfigureAwait(false);
        }

        public static  bool IsTokenExpired()
        {
            var timeSinceTokenUpdate = (DateTime.Now - tokenLastUpdated).TotalSeconds;
            // Reports expiry 10 seconds early: with expires_in 3600 it returns true from 3590
            // seconds after the last update. Before any sign-in the stored lifetime is 0 and the
            // time is DateTime's default, so it returns true.
            return timeSinceTokenUpdate >= tokenExpiryInSeconds - expiryErrorMarginInSeconds;
        }

        /// <summary>
        /// Reuses the refresh token and connection settings saved by the last sign-in or refresh,
        /// and passes no cancellation token.
        /// </summary>
        public static async Task RefreshTokenAsync()
        {
            var tokenUpdateParameters = new Dictionary<string, string>
            {
                [grantTypeRefresh] = refreshToken,
                ["grant_type"] = grantTypeRefresh,
                ["client_id"] = authClientId
            };

            if (authClientSecret != null)
            {
                tokenUpdateParameters["client_secret"] = authClientSecret;
            }

            await UpdateTokenAsync(httpClient, authUri, tokenUpdateParameters).ConfigureAwait(false);
        }

        private static async Task UpdateTokenAsync(HttpClient client, string uri,
            Dictionary<string, string> parameters, CancellationToken cancellationToken = default)
        {
            try
            {
                Log.Debug("Updating token");
                var response = await client.PostAsync(uri, new FormUrlEncodedContent(parameters), cancellationToken)
                    .ConfigureAwait(false);
               
                var responseContent =
                    await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);

                Log.Debug("Token update response status: {StatusCode}", response.StatusCode);
                // Checked only after the body stream is read. A failure status throws
                // HttpRequestException, which is caught below, logged and rethrown, leaving the
                // stored token unchanged.
                response.EnsureSuccessStatusCode();

                var token = await JsonSerializer.DeserializeAsync<Token>(responseContent, cancellationToken: cancellationToken).ConfigureAwait(false);

                // State changes only after a successful response and parse, so a failed update
                // keeps the previous token and lifetime.
                tokenLastUpdated = DateTime.Now;
                tokenExpiryInSeconds = token.ExpiresIn;
                AccessToken = token.AccessToken;
                // Keeps the previous refresh token when the response carries none.
                refreshToken = token.RefreshToken ?? refreshToken;
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Received error status code");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while updating token");
                throw;
            }
        }
    }
}
