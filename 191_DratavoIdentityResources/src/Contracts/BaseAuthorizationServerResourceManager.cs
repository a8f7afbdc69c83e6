using Dratavo.Identity.Resources.Events;
using Dratavo.Identity.Resources.Implementation;
using Dratavo.Identity.Resources.Model;

namespace Dratavo.Identity.Resources.Contracts
{
    /// <summary>
    /// Token and address state shared by the V1 and V2 resource managers. A Build method obtains the
    /// first token and keeps the way to obtain the next one, which the token-expired event runs again.
    /// </summary>
    public abstract class BaseAuthorizationServerResourceManager : IBaseAuthorizationServerResourceManager
    {
        private Func<TokenResponse> requestToken;

        protected AccessTokenRefreshHandler accessTokenRefreshHandler = new AccessTokenRefreshHandler();

        protected string Token { get; set; }

        protected string ServiceBaseAddress { get; set; }

        protected string ApplicationBaseUrlSuffix { get; set; }

        protected string ApiAddressSuffix { get; set; }

        /// <summary>
        /// The caller's refresh callback of the access-token flow; null in the other flows.
        /// </summary>
        protected Func<string> AccessTokenHandlerByReference { get; set; }

        /// <summary>
        /// The most items one request may carry, as the token response grants it.
        /// </summary>
        protected int RequestBatchSize { get; set; }

        public IEnumerable<string> ConsentedScopes { get; private set; } = Enumerable.Empty<string>();

        /// <summary>
        /// Requests a token with the client credentials flow. Unless keepApiAddressSuffix is set, the API
        /// suffix is made to end with one "/" ("api" gives "api/").
        /// </summary>
        protected void BuildWithClientCredentials(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string clientScopes, bool keepApiAddressSuffix)
        {
            SetAddresses(authorityAddress, applicationBaseUrlSuffix, keepApiAddressSuffix ? apiAddressSuffix : NormalizeSuffix(apiAddressSuffix));
            Authenticate(() => new AccessTokenHandler().GetTokenForClientCredentials(ServiceBaseAddress, applicationBaseUrlSuffix, clientId, clientSecret, clientScopes));
        }

        protected void BuildWithTokenExchange(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string audience, string subjectToken)
        {
            SetAddresses(authorityAddress, applicationBaseUrlSuffix, NormalizeSuffix(apiAddressSuffix));
            Authenticate(() => new AccessTokenHandler().GetTokenForTokenExchange(ServiceBaseAddress, applicationBaseUrlSuffix, clientId, clientSecret, audience, subjectToken));
        }

        protected void BuildWithAuthorizationCode(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string authorizationCode, string redirectUri)
        {
            SetAddresses(authorityAddress, applicationBaseUrlSuffix, NormalizeSuffix(apiAddressSuffix));
            Authenticate(() => new AccessTokenHandler().GetTokenForAuthorizationCode(ServiceBaseAddress, applicationBaseUrlSuffix, clientId, clientSecret, authorizationCode, redirectUri));
        }

        /// <summary>
        /// Uses the caller's token; when it expires, refreshTokenHandler is asked for the next one.
        /// </summary>
        protected void BuildWithAccessToken(string accessToken, Func<string> refreshTokenHandler)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentNullException(nameof(accessToken));
            }

            Token = accessToken;
            AccessTokenHandlerByReference = refreshTokenHandler;
        }

        /// <summary>
        /// Runs the flow the manager was built with again; a manager built from an access token asks the
        /// caller's refresh callback instead.
        /// </summary>
        protected void AccessTokenRefreshHandler_OnTokenExpired(ref string accessToken)
        {
            if (requestToken != null)
            {
                ApplyToken(requestToken());
            }
            else if (AccessTokenHandlerByReference != null)
            {
                Token = AccessTokenHandlerByReference();
            }

            accessToken = Token;
        }

        protected void AccessTokenRefreshHandler_OnTokenExpired_ByFallback(ref string accessToken)
        {
            Token = AccessTokenHandlerByReference();
            accessToken = Token;
        }

        /// <summary>
        /// The token endpoint is joined to the authority as given, so the authority is made to end with "/".
        /// </summary>
        private void SetAddresses(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix)
        {
            ServiceBaseAddress = string.IsNullOrEmpty(authorityAddress) ? authorityAddress : authorityAddress.TrimEnd('/') + "/";
            ApplicationBaseUrlSuffix = applicationBaseUrlSuffix;
            ApiAddressSuffix = apiAddressSuffix;
        }

        private static string NormalizeSuffix(string suffix)
        {
            return string.IsNullOrEmpty(suffix) ? string.Empty : suffix.TrimEnd('/', '\\') + "/";
        }

        private void Authenticate(Func<TokenResponse> tokenRequest)
        {
            ApplyToken(tokenRequest());
            requestToken = tokenRequest;
        }

        private void ApplyToken(TokenResponse tokenResponse)
        {
            Token = tokenResponse.AccessToken;
            ConsentedScopes = tokenResponse.ConsentedScopes;
            RequestBatchSize = tokenResponse.RequestBatchSize;
        }
    }
}
