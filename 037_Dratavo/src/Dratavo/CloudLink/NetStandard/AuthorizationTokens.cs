using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.NetStandard.Identity;

namespace Dratavo.CloudLink.NetStandard
{
    /// <summary>
    /// Utility class for the default implementations of <see cref="RetrieveAuthorizationToken"/>.
    /// </summary>
    public static class AuthorizationTokens
    {
        /// <summary>
        /// Creates a <see cref="AuthorizationTokenRetriever"/> instance of the preferred version based on the application name.
        /// </summary>
        /// <param name="httpClient">The http client.</param>
        /// <param name="application">The application name that is consuming gRPC cloud link.</param>
        /// <returns>A <see cref="AuthorizationTokenRetriever"/>. instance of the preferred retriever version.</returns>
        public static AuthorizationTokenRetriever CreateAuthorizationTokenRetriever(HttpClient httpClient, string application)
        {
            return new AuthorizationTokenRetriever(httpClient, GetRetrieveAuthorizationToken(application));
        }

        /// <summary>
        /// Obtains a <see cref="RetrieveAuthorizationToken"/> instance of the preferred version based on the application name.
        /// </summary>
        /// <param name="application">The application name that is consuming gRPC cloud link.</param>
        /// <returns>A <see cref="RetrieveAuthorizationToken"/> instance of the preferred version.</returns>
        public static RetrieveAuthorizationToken GetRetrieveAuthorizationToken(string application)
        {
            // A null or blank name throws ArgumentException from this first check, never
            // KeyNotFoundException. Matching ignores case, so "mobicontrol" selects the same
            // retriever.
            if (CloudLinkConfigurationUtils.IsMobiControl(application))
            {
                return RetrieveMobiControlAuthorizationToken;
            }

            // Identity, RTLS and Connect all share one retriever and differ only in the request
            // values.
            if (CloudLinkConfigurationUtils.IsDratavoIdentity(application) ||
                CloudLinkConfigurationUtils.IsRTLS(application) ||
                CloudLinkConfigurationUtils.IsConnect(application))
            {
                return RetrieveDratavoIdentityAuthorizationToken;
            }

            // Any other non-blank name throws, with the name itself as the message.
            throw new KeyNotFoundException(application);
        }

        /// <summary>
        /// Retrieves an Authorization Token for MobiControl.
        /// </summary>
        /// <param name="httpClient">The http client.</param>
        /// <param name="request">Token request body.</param>
        /// <returns>The Authorization Token.</returns>
        public static async Task<AuthorizationTokenResponse> RetrieveMobiControlAuthorizationToken(HttpClient httpClient, AuthorizationTokenRequest request)
        {
            if (httpClient == null)
            {
                throw new ArgumentNullException(nameof(httpClient));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var token = await new IdentityClient(httpClient)
                .GetTokenAsync(request.AuthorizationEndpoint, request.ClientId, request.Secret, request.Scope)
                .ConfigureAwait(false);

            // StatusCode is left at its default here; only the Dratavo Identity path sets it.
            return new AuthorizationTokenResponse { AccessToken = token };
        }

        /// <summary>
        /// Retrieves an Authorization Token for Dratavo Identity including Rtls and Connect
        /// </summary>
        /// <param name="httpClient">The http client.</param>
        /// <param name="request">Token request body.</param>
        /// <returns>The Authorization Token.</returns>
        public static async Task<AuthorizationTokenResponse> RetrieveDratavoIdentityAuthorizationToken(HttpClient httpClient, AuthorizationTokenRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (httpClient == null)
            {
                throw new ArgumentNullException(nameof(httpClient));
            }

            // This is a client-credentials grant, with the secret sent in the form body.
            var oAuth2Parameters = new Dictionary<string, string>
            {
                {"client_id", request.ClientId},
                {"client_secret", request.Secret},
                {"grant_type", "client_credentials"},
                {"scope", request.Scope}
            };

            var clientRequest = new HttpRequestMessage()
            {
                Content = new FormUrlEncodedContent(oAuth2Parameters),
                RequestUri = new Uri(request.AuthorizationEndpoint + "?name=" + WebUtility.UrlEncode(request.ClientId)),
                Method = HttpMethod.Post,
                Version = new Version(1, 1)
            };

            var tokenResponse = await httpClient.SendAsync(clientRequest).ConfigureAwait(false);
            // A 401 returns an empty token with the status, so callers must check StatusCode. Any
            // other non-success status throws HttpRequestException below.
            if (tokenResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new AuthorizationTokenResponse { AccessToken = string.Empty, StatusCode = tokenResponse.StatusCode };
            }

            tokenResponse.EnsureSuccessStatusCode();

            // A body that is not a JSON object makes Parse throw.
            var tokenResult = JObject.Parse(await tokenResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
            var accessToken = tokenResult.Value<string>("access_token");
            // A missing or whitespace access_token counts as failure even on a 2xx status.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ApplicationException("Authorization token retrieval failure.");
            }

            return new AuthorizationTokenResponse { AccessToken = accessToken, StatusCode = tokenResponse.StatusCode };
        }
    }
}
