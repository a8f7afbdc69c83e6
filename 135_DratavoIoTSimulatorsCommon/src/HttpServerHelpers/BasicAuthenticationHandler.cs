/*
 * Checks HTTP Basic credentials for ASP.NET Core authentication. The Authorization header is
 * decoded into a user name and password, compared with the values held by the shared User
 * instance, and accepted only on an HTTPS request. Each failed check returns its own failure
 * message and stops there, so the order of the checks decides which message a client sees. On
 * success it builds a principal with a single name claim under the configured scheme.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;

namespace Dratavo.IoT.Simulators.Common.HttpServerHelpers
{
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        /// <summary>
        /// Resolved once per handler instance; GetInstance returns the same User on every call.
        /// </summary>
        private readonly User userInstance = User.GetInstance();

        public BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, UrlEncoder encoder, ILoggerFactory logger, ISystemClock clock) : base(options, logger, encoder, clock)
        { }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string username = string.Empty;
            string password = string.Empty;

            if (!Request.Headers.ContainsKey("Authorization"))
            {
                return Task.FromResult(AuthenticateResult.Fail("Missing Authorization Header"));
            }

            // Every exception in the parsing below ends in the one Invalid Authorization Header
            // result. This covers an unparsable header, invalid Base64, and a decoded value with
            // no colon, where decodedCred has one element and index 1 throws.
            try
            {
                AuthenticationHeaderValue? authHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]!);
                byte[] credentials = Convert.FromBase64String(authHeader.Parameter!);
                // Splitting into at most two parts keeps any later colons in the password:
                // "ab:c:d" gives user "ab" and password "c:d".
                string[] decodedCred = Encoding.UTF8.GetString(credentials).Split(':', 2);
                username = decodedCred[0];
                password = decodedCred[1];

                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    return Task.FromResult(AuthenticateResult.Fail("Blank Username or Password"));
                }
            }
            catch
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization Header"));
            }

            if (!string.Equals(username, userInstance.GetUserName()) || !string.Equals(password, userInstance.GetPassword()))
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Username or Password"));
            }

            if (!Context.Request.IsHttps)
            {
                return Task.FromResult(AuthenticateResult.Fail("Need to use HTTPS"));
            }

            AuthenticationTicket? authTicket = new(new ClaimsPrincipal(new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.Name, userInstance.GetUserName()!)
            }, Scheme.Name)), Scheme.Name);
            return Task.FromResult(AuthenticateResult.Success(authTicket));
        }
    }
}
