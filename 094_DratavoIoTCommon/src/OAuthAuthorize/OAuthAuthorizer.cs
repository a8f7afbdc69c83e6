/*
 * Keeps one OAuth2 access token for the whole process in static state. Either sign-in method
 * stores the HttpClient, client id, secret and token URI, then posts a form to obtain a token.
 * RefreshTokenAsync reuses those stored values, so a sign-in must run before it. UpdateTokenAsync
 * is the single place that writes the token, its timestamp and its lifetime. IsTokenExpired reads
 * those values back to decide when a refresh is due.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.IoT.Common.OAuthAuthorize;

public static class OAuthAuthorizer
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(OAuthAuthorizer));

    private const string tokenEndpoint = "token";
    private const string grantTypePassword = "password";
    private const string grantTypeRefresh = "refresh_token";
    private const string grantTypeClientCredentials = "client_credentials";
    /// <summary>
    /// Tokens count as expired this many seconds early: with expires_in 3600, IsTokenExpired turns
    /// true once 3590 seconds have passed.
    /// </summary>
    private const int expiryErrorMarginInSeconds = 10;

    private static HttpClient httpClient;
    private static string authUri;
    private static string authClientId;
    private static string authClientSecret;

    /// <summary>
    /// Before any sign-in this holds DateTime.MinValue and the lifetime is 0, so IsTokenExpired
    /// compares a huge elapsed time against -10 and returns true.
    /// </summary>
    private static DateTime tokenLastUpdated;
    private static string refreshToken;
    private static int tokenExpiryInSeconds;

    private class Token
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }
        
        [JsonPropertyName("token_type")]
        public string? TokenType { get; set; }
        
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }
        
        [JsonPropertyName("refresh_token")]
        public string? RefreshToken { get; set; }
    }

    public static string AccessToken { get; private set; } = null;

    public static async Task SignInAsync(HttpClient client, string baseUrl, string username, string password, string clientId, string clientSecret = null, CancellationToken cancellationToken = default)
    {
        httpClient = client;
        authClientId = clientId;
        authClientSecret = clientSecret;
        // Plain concatenation adds no separator, so the base needs a trailing slash: a base ending
        // in "/auth/" yields ".../auth/token".
        authUri = baseUrl + tokenEndpoint;

        // The constant grantTypePassword also serves as the form field name, so the password is
        // sent under the key "password".
        var parameters = new Dictionary<string, string>
        {
            { grantTypePassword, password },
            { "username", username },
            { "grant_type", grantTypePassword },
            { "client_id", authClientId }
        };
        // client_secret is sent only when one was given, which allows public clients that have no
        // secret.
        if (authClientSecret != null)
        {
            parameters["client_secret"] = authClientSecret;
        }
        await UpdateTokenAsync(httpClient, authUri, parameters, cancellationToken).ConfigureAwait(false);
    }

    public static async Task SignInClientCredentialFlowAsync(HttpClient client, string baseUrl, string clientId, string clientSecret, CancellationToken cancellationToken = default)
    {
        httpClient = client;
        authClientId = clientId;
        authClientSecret = clientSecret;
        authUri = baseUrl + tokenEndpoint;

        var parameters = new Dictionary<string, string>
        {
            { "grant_type", grantTypeClientCredentials },
            { "client_id", authClientId }
        };
        if (authClientSecret != null)
        {
            parameters["client_secret"] = authClientSecret;
        }
        await UpdateTokenAsync(httpClient, authUri, parameters, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Uses local time, the same clock UpdateTokenAsync uses to record tokenLastUpdated, so both
    /// sides of the subtraction match.
    /// </summary>
    public static bool IsTokenExpired()
    {
        return (DateTime.Now - tokenLastUpdated).TotalSeconds >= tokenExpiryInSeconds - expiryErrorMarginInSeconds;
    }

    /// <summary>
    /// Takes no arguments and accepts no cancellation token; it relies entirely on the client, URI
    /// and credentials saved by the last sign-in.
    /// </summary>
    public static async Task RefreshTokenAsync()
    {
        var parameters = new Dictionary<string, string>
        {
            { grantTypeRefresh, refreshToken },
            { "grant_type", grantTypeRefresh },
            { "client_id", authClientId }
        };
        if (authClientSecret != null)
        {
            parameters["client_secret"] = authClientSecret;
        }
        await UpdateTokenAsync(httpClient, authUri, parameters).ConfigureAwait(false);
    }

    /// <summary>
    /// All three flows funnel through this method, so a failure anywhere leaves the previous token,
    /// timestamp and refresh token unchanged.
    /// </summary>
    private static async Task UpdateTokenAsync(HttpClient client, string uri, Dictionary<string, string> parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            Log.Debug("Updating token");
            var response = await client.PostAsync(uri, new FormUrlEncodedContent(parameters), cancellationToken).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            Log.Debug("Token update response status: {StatusCode}", response.StatusCode);

            // Logging the status first means failed responses are still recorded before this
            // throws HttpRequestException.
            response.EnsureSuccessStatusCode();

            var token = await JsonSerializer.DeserializeAsync<Token>(responseContent, cancellationToken: cancellationToken).ConfigureAwait(false);
            // The timestamp is taken after the response arrives, so the lifetime is measured from
            // receipt. If expires_in is absent, the lifetime becomes 0 and the token counts as
            // expired at once.
            tokenLastUpdated = DateTime.Now;
            tokenExpiryInSeconds = token.ExpiresIn;
            AccessToken = token.AccessToken;
            // Replaced only when the response returns a new refresh token; otherwise the previous
            // one is kept.
            refreshToken = token.RefreshToken ?? refreshToken;
        }
        catch (HttpRequestException ex)
        {
            Log.Error(ex, "Received error status code");
            // A bare throw rethrows the same exception with its stack trace intact after logging.
            throw;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while updating token");
            throw;
        }
    }
}
