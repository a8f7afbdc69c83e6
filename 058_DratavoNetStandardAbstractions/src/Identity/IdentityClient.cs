namespace Dratavo.NetStandard.Identity
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// OAuth2 client of a token endpoint; the caller owns the HttpClient.
    /// </summary>
    public sealed class IdentityClient
    {
        private readonly HttpClient _httpClient;

        public IdentityClient(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Client-credentials grant: the client id and secret go in a Basic authorization header,
        /// the grant type and scope in the form body. Returns the "access_token" of the answer; a
        /// non-success status throws HttpRequestException, an answer without a token
        /// InvalidOperationException.
        /// </summary>
        public async Task<string> GetTokenAsync(string tokenEndpoint, string clientId, string secret, string scope)
        {
            if (string.IsNullOrWhiteSpace(tokenEndpoint)) throw new ArgumentException(nameof(tokenEndpoint));
            if (string.IsNullOrWhiteSpace(clientId)) throw new ArgumentException(nameof(clientId));

            var form = new Dictionary<string, string> { { "grant_type", "client_credentials" } };
            if (!string.IsNullOrWhiteSpace(scope))
            {
                form.Add("scope", scope);
            }

            using (var request = new HttpRequestMessage(HttpMethod.Post, tokenEndpoint) { Content = new FormUrlEncodedContent(form) })
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(Uri.EscapeDataString(clientId) + ":" + Uri.EscapeDataString(secret ?? string.Empty))));
                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var token = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Value<string>("access_token");
                    return string.IsNullOrWhiteSpace(token)
                        ? throw new InvalidOperationException("The token endpoint answered without an access token.")
                        : token;
                }
            }
        }
    }
}
