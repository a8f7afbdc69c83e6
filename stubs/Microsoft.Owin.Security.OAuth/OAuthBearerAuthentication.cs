// Stands in for the bearer-token part of the Microsoft.Owin.Security.OAuth package: reads
// "Authorization: Bearer <token>", unprotects the token with the configured format and, when the ticket has not
// expired, makes its identity the request's user. A request without a valid token goes on anonymous.
namespace Microsoft.Owin.Security.OAuth
{
    using System;
    using System.Security.Claims;
    using System.Threading.Tasks;

    public class OAuthBearerAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "Bearer";

        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
    }

    public class OAuthBearerAuthenticationMiddleware : OwinMiddleware
    {
        private const string Scheme = "Bearer ";

        private readonly OAuthBearerAuthenticationOptions _options;

        public OAuthBearerAuthenticationMiddleware(OwinMiddleware next, OAuthBearerAuthenticationOptions options)
            : base(next)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override Task Invoke(IOwinContext context)
        {
            string[] values;
            if (context.Request.Headers.TryGetValue("Authorization", out values) && values.Length > 0
                && values[0].StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
            {
                var ticket = _options.AccessTokenFormat.Unprotect(values[0].Substring(Scheme.Length).Trim());
                if (ticket != null && ticket.Identity != null
                    && (!ticket.Properties.ExpiresUtc.HasValue || ticket.Properties.ExpiresUtc.Value > DateTimeOffset.UtcNow))
                {
                    context.Request.User = new ClaimsPrincipal(ticket.Identity);
                }
            }

            return Next.Invoke(context);
        }
    }
}

namespace Owin
{
    using Microsoft.Owin.Security.OAuth;

    public static class OAuthBearerAuthenticationExtensions
    {
        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            return app.Use(typeof(OAuthBearerAuthenticationMiddleware), options);
        }
    }
}
