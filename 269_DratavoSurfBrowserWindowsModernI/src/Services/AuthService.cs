/*
 * Exchanges an authorization code or a stored refresh token for access and refresh tokens, then
 * uses the access token to fetch the signed-in user's details. Every token response that
 * deserializes is written to the key-value store. Whether a refresh is possible depends only on a
 * non-blank stored refresh token. A 401 on the user-info call triggers one refresh and retry,
 * while a 403 clears both stored tokens. Errors are logged or swallowed and reach callers as null
 * rather than as exceptions.
 */
using Newtonsoft.Json;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Converters;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class AuthService : IAuthService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISurfPayloadService _payloadService;
        private readonly ITraceLogger _logger;
        /// <summary>
        /// Holds the stored AccessToken and RefreshToken values. They are read by IsAuthFlow and
        /// GetTokensAsync, and written after a token response or a 403.
        /// </summary>
        private readonly IKeyValueService _keyValueService;

        public AuthService(
            IHttpClientFactory httpClientFactory,
            ISurfPayloadService payloadService,
            ITraceLogger logger,
            IKeyValueService keyValueService)
        {
            _httpClientFactory = httpClientFactory ?? throw new
                                                        ArgumentNullException(nameof(httpClientFactory));
            _payloadService = payloadService ?? throw new
                                                        ArgumentNullException(nameof(payloadService));
            _logger = logger ?? throw new
                                                        ArgumentNullException(nameof(logger));
            _keyValueService = keyValueService;
        }

        /// <summary>
        /// Returns null when no tokens could be obtained. Otherwise it returns GetUserInfo's
        /// result, which can itself be null.
        /// </summary>
        public async Task<DeviceUserPerson> GetLoginDetails(string consumeCode = null)
        {
            AccessAndRefreshTokens token = await GetTokensAsync(consumeCode);
            if (token == null)
                return null;
            DeviceUserPerson response = await GetUserInfo(token.AccessToken);
            return response;
        }
        public Task<AccessAndRefreshTokens> GetTokensAsync(string consumeCode = null)
        {
            // With no code and no stored refresh token there is nothing to exchange, so this
            // returns an already completed null task without sending any request.
            if (string.IsNullOrWhiteSpace(consumeCode) &&
                !IsAuthFlow())
            {
                return Task.FromResult<AccessAndRefreshTokens>(null);
            }

            string grantType = string.Empty;
            string code = string.Empty;
            string codeType = string.Empty;

            // A supplied code always takes precedence. The stored refresh token is used only when
            // the code is blank.
            if (string.IsNullOrWhiteSpace(consumeCode) &&
                IsAuthFlow())
            {
                grantType = "RefreshToken";
                code = _keyValueService.GetValue("RefreshToken");
                codeType = "refresh_token";
            }
            else
            {
                grantType = "Code";
                code = consumeCode;
                codeType = "authorization_code";
            }

            var clientID = _payloadService.GetPayloadConfig()?.CvPayloadList?.LoginSettings?.ClientId ?? string.Empty;

            // The second field is named after the grant itself. For example, consumeCode "abc"
            // posts Grant_type=authorization_code and Code=abc, while a refresh posts
            // Grant_type=refresh_token and RefreshToken set to the stored value. Client_id falls
            // back to empty when the payload config lacks it.
            var content = new FormUrlEncodedContent(new[]
            {
                        new KeyValuePair<string, string>("Grant_type", codeType),
                        new KeyValuePair<string, string>(grantType, code),
                        new KeyValuePair<string, string>("Client_id", clientID),
                        new KeyValuePair<string, string>("Redirect_uri", "surf/consumeCode")
                    });
            return GetAuthTokensAsync(content);
        }
        public Task<DeviceUserPerson> GetUserInfo(string accessToken)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                _logger.Error("Failed to fetch user info. Access token was either null or empty.");
                return Task.FromResult<DeviceUserPerson>(null);
            }
            return Impl(accessToken);
        }

        /// <summary>
        /// The public path allows exactly one retry. The inner retry passes false, so a second 401
        /// returns null instead of refreshing again.
        /// </summary>
        private Task<DeviceUserPerson> Impl(string accessToken) => Impl(accessToken, true);

        private async Task<DeviceUserPerson> Impl(string accessToken, bool retryOnUnauthorized)
        {
            try
            {
                using var client = _httpClientFactory.Create(GetDuasUri());
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                string endPoint = $"{GetDuasUri()}/oidc/userinfo";
                var response = await client.GetAsync(endPoint);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        string json = await response.Content.ReadAsStringAsync();
                        var deviceUserInfo = JsonConvert.DeserializeObject<DeviceUserPerson>(json, new JsonSerializerSettings
                        {
                            ContractResolver = new CustomContractResolver()
                        });
                        return deviceUserInfo;
                    // A 401 with a stored refresh token triggers one refresh and a retry; the
                    // refresh overwrites the stored refresh token, so the retry runs only if the
                    // service issues tokens again, and a repeated 401 on the retry returns null.
                    case HttpStatusCode.Unauthorized:
                        {
                            // Retrying needs both the flag and a stored refresh token. Without
                            // either, a 401 simply returns null.
                            if (retryOnUnauthorized && IsAuthFlow())
                            {
                                var token = await GetTokensAsync();
                                if(token != null)
                                {
                                    // A blank refreshed access token goes to GetUserInfo, which
                                    // logs and returns null. A usable token is retried directly
                                    // with retry disabled.
                                    var info = string.IsNullOrWhiteSpace(token.AccessToken)
                                        ? await GetUserInfo(token.AccessToken)
                                        : await Impl(token.AccessToken, false);
                                    return info;
                                }
                                else
                                {
                                    return null;
                                }
                            }
                            return null;
                        }
                    // Blanking both tokens makes IsAuthFlow false. Later calls without a code
                    // therefore return null until a new authorization code is consumed.
                    case HttpStatusCode.Forbidden:
                        _keyValueService.SetValue("AccessToken", string.Empty);
                        _keyValueService.SetValue("RefreshToken", string.Empty);
                        return null;
                    // Other status codes return null without logging.
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Network, response-reading and JSON errors all end here, are logged by message
                // only, and give null.
                _logger.Error($"Error occured while fetching user info : {ex.Message}");
                return null;
            }
        }

        private string GetDuasUri()
        {
            // Read on every request, so the endpoint can change between calls. A missing link
            // anywhere in the config chain yields empty.
            var uri = _payloadService?.GetPayloadConfig()?.CvPayloadList?.LoginSettings?.DuasEndpoint ?? string.Empty;
            if (string.IsNullOrWhiteSpace(uri))
            {
                _logger.Error("Duas endpoint found empty. Request terminated");
                // An unconfigured endpoint is logged and reported as null rather than empty.
                return null;
            }
            return uri;
        }

        private bool IsAuthFlow()
        {
            // A whitespace-only refresh token counts as absent.
            return !string.IsNullOrWhiteSpace(_keyValueService.GetValue("RefreshToken"));
        }
        private async Task<AccessAndRefreshTokens> GetAuthTokensAsync(FormUrlEncodedContent content)
        {
            try
            {
                using var client = _httpClientFactory.Create(GetDuasUri());
                // Posts to the token path under the same base endpoint used for user info.
                string endPoint = $"{GetDuasUri()}/oauth/2.0/token";
                var response = await client.PostAsync(endPoint, content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<AccessAndRefreshTokens>(jsonString, new JsonSerializerSettings
                    {
                        ContractResolver = new CustomContractResolver()
                    });
                    // Both tokens are stored only when deserialization produced an object. Each
                    // success overwrites the previous refresh token, which is why a retry after
                    // 401 depends on the service issuing new tokens.
                    if (result != null)
                    {
                        _keyValueService.SetValue("AccessToken", result.AccessToken);
                        _keyValueService.SetValue("RefreshToken", result.RefreshToken);
                    }
                    return result;
                }
                // On a non-success status the reason phrase is logged and the stored tokens are
                // left unchanged.
                _logger.Error($"Failed to fetch tokens : {response.ReasonPhrase}");
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions leave the stored tokens untouched and report null, the same as a
                // failed status.
                _logger.Error($"Error fectching tokens: {ex.Message}");
                return null;
            }
        }
    }
}
