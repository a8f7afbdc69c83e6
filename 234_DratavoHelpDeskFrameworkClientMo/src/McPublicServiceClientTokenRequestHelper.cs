/*
 * Sends token and health-check requests to a REST API through one shared IRestApiConnection.
 * BuildTokenRequest is the common step: it sets a Basic credential on the connection and returns a
 * password-grant form body. RequestToken posts that body to get a real token, and VerifyRestApi
 * posts it with fixed probe values. HealthCheck runs the web console check, then the REST API
 * check, and folds both results into one aggregate. The credential lives on the connection, so
 * each token build replaces the one set by the previous build.
 */
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Properties;
using Dratavo.HelpDesk.Framework.Common;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    internal class McPublicServiceClientTokenRequestHelper
    {
        /// <summary>
        /// Status codes that show the token endpoint is reachable even though the request failed; a
        /// 400 is what the probe credentials are expected to draw.
        /// </summary>
        private static readonly List<HttpStatusCode> McRestApiPresenceCodes = new List<HttpStatusCode>() { HttpStatusCode.BadRequest };

        public McPublicServiceClientTokenRequestHelper(IRestApiConnection connection)
        {
            Connection = connection;
        }

        private IRestApiConnection Connection { get; }

        /// <summary>
        /// Joins clientId and base64Secret with a colon (for example "a" and "b" become "a:b"),
        /// Base64-encodes the result and applies it as a Basic credential on the connection before
        /// returning the body, so the header is already set when the caller posts.
        /// </summary>
        private FormUrlEncodedContent BuildTokenRequest(string clientId, string base64Secret, string userName, string password)
        {
            var hash = Base64Encoder.Encode(string.Format(CultureInfo.InvariantCulture, "{0}:{1}", clientId, base64Secret));
            Connection.ApplyToken(hash, "Basic");
            return new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = userName,
                ["password"] = password
            });
        }

        public async Task<HealthCheckResult> HealthCheck()
        {
            var config = Connection.RestApiConfig;
            // The builder only supplies the base URI, with the configured port, that is quoted in
            // the web console message; the web console request itself goes through Connection.
            var builder = new UriBuilder(config.BaseUri) { Port = config.PortNumber };

            // Each check is awaited in turn inside the initializer, so the REST API probe starts
            // only after the web console check has finished.
            var results = new List<HealthCheckResult>
            {
                await VerifyWebConsole(builder.Uri),
                await VerifyRestApi()
            };

            return new HealthCheckResult
            {
                Name = config.Name,
                Type = "aggregate",
                Results = results,
                Status = HealthCheckResult.GetAggregatedStatus(results)
            };
        }

        public async Task<JsonWebTokenResponse> RequestToken(JwtAudience authCredentials, string userName, string password)
        {
            using (var content = BuildTokenRequest(authCredentials.ClientId, authCredentials.Base64Secret, userName, password))
            {
                // The post goes to the relative path Token and carries the Basic credential that
                // BuildTokenRequest has just applied.
                using (var tokenResponse = await Connection.HttpPostAsync("Token", content))
                {
                    tokenResponse.EnsureRestSuccessStatusCode();
                    return await tokenResponse.Content.ReadAsAsync<JsonWebTokenResponse>();
                }
            }
        }

        private async Task<HealthCheckResult> VerifyRestApi()
        {
            HealthCheckResult result;
            HttpResponseMessage check;

            using (var content = BuildProbeTokenRequest())
            {
                check = await Connection.HttpPostAsync("Token", content);
            }

            // A listed code or any 2xx status marks the API as Up. For example, a 400 is Up, while
            // a 404 is Down and its message shows 404 and NotFound.
            if (McRestApiPresenceCodes.Contains(check.StatusCode) || check.IsSuccessStatusCode)
            {
                result = new HealthCheckResult
                {
                    Name = "restapi",
                    Type = "connection",
                    Status = HealthStatus.Up,
                    Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthCheck_MobiControl_Success, Connection.BuildRequestUri("Token"))
                };
            }
            else
            {
                result = new HealthCheckResult
                {
                    Name = "restapi",
                    Type = "connection",
                    Status = HealthStatus.Down,
                    Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthCheck_MobiControl_Error, Connection.BuildRequestUri("Token"), (int)check.StatusCode, check.StatusCode)
                };
            }

            return result;
        }

        private HttpContent BuildProbeTokenRequest()
        {
            // Fixed probe values; they only need to make the token endpoint answer, not to yield a
            // token.
            const string clientId = "PROBE_CLIENT_ID_PLACEHOLDER";
            const string base64Secret = "PROBE_CLIENT_SECRET_PLACEHOLDER";
            const string userName = "healthcheck"; //Triggers a 400 if the endpoint is present
            const string password = "healthcheck";

            return BuildTokenRequest(clientId, base64Secret, userName, password);
        }

        private async Task<HealthCheckResult> VerifyWebConsole(Uri uri)
        {
            // Only a 2xx from the relative path Empty counts as Up; uri is used only in the
            // message.
            using (var response = await Connection.HttpGetAsync("Empty"))
            {
                if (response.IsSuccessStatusCode)
                {
                    return new HealthCheckResult
                    {
                        Name = "webconsole",
                        Type = "connection",
                        Status = HealthStatus.Up,
                        Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthCheck_MobiControl_WebConsole_Success, uri)
                    };
                }
                else
                {
                    return new HealthCheckResult
                    {
                        Name = "webconsole",
                        Type = "connection",
                        Status = HealthStatus.Down,
                        Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthCheck_MobiControl_WebConsole_Error, uri, (int)response.StatusCode, response.StatusCode)
                    };
                }
            }
        }
    }
}
