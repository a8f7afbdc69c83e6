/*
 * Authentication handler that accepts any Authorization header beginning with "Bearer " without
 * checking the token. On success the principal has a single name claim, "anonymous", so
 * HttpContext.User is populated. A missing header or any other scheme fails.
 */
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Dratavo.Connect.Simulators.GenericThermal.Middleware{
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
            string authHeader = Request.Headers["Authorization"].FirstOrDefault();

            // The prefix match ignores case, so "bearer xyz" passes. A bare "Bearer" with no
            // trailing space fails.
            if (authHeader != null && authHeader.StartsWith("Bearer ", System.StringComparison.OrdinalIgnoreCase))
            {
                string token = authHeader.Substring("Bearer ".Length).Trim();

                // Build a dummy ClaimsPrincipal so that HttpContext.User is non-null
                var claims = new[]
                {
                    new Claim(ClaimTypes.Name, "anonymous")
                };

                var identity = new ClaimsIdentity(claims, "Bearer");
                var principal = new ClaimsPrincipal(identity);

                // The ticket's scheme is the literal "Bearer", not Scheme.Name, whatever name this
                // handler was registered under.
                var ticket = new AuthenticationTicket(principal, "Bearer");

                return Task.FromResult(AuthenticateResult.Success(ticket));
            }

            return Task.FromResult(AuthenticateResult.Fail("Authorization header missing or invalid"));
        }
    }
}
