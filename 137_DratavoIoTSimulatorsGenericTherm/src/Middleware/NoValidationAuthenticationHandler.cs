/*
 * Authentication handler that accepts any request whose first Authorization value starts with
 * "Bearer ", compared case-insensitively. The token text is never validated. Every accepted
 * request gets the same principal, named "anonymous", and a missing or differently prefixed header
 * fails.
 */
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Dratavo.IoT.Simulators.GenericThermal.Middleware
{
    public class NoValidationAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public NoValidationAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock)
            : base(options, logger, encoder, clock)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // this handler only checks that a bearer header is provided
            var authHeader = Request.Headers["Authorization"].FirstOrDefault();

            // "bearer abc" passes because of OrdinalIgnoreCase. "Bearer" with no following space,
            // or "Basic abc", fails.
            if (authHeader != null && authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                var token = authHeader.Substring("Bearer ".Length).Trim();

                var claims = new[] { new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.Name, "anonymous") };
                var identity = new System.Security.Claims.ClaimsIdentity(claims, "Bearer");
                var principal = new System.Security.Claims.ClaimsPrincipal(identity);
                // Both the identity's authentication type and the ticket use the fixed name
                // "Bearer", whatever scheme name the handler was registered under.
                var ticket = new AuthenticationTicket(principal, "Bearer");

                return Task.FromResult(AuthenticateResult.Success(ticket));
            }

            return Task.FromResult(AuthenticateResult.Fail("Authorization header missing or invalid"));
        }
    }
}
