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

        /// <summary>
        /// When set, turns the token into a ticket instead of <see cref="AccessTokenFormat"/>.
        /// </summary>
        public Microsoft.Owin.Security.Infrastructure.IAuthenticationTokenProvider AccessTokenProvider { get; set; }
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

        public override async Task Invoke(IOwinContext context)
        {
            string[] values;
            if (context.Request.Headers.TryGetValue("Authorization", out values) && values.Length > 0
                && values[0].StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
            {
                string token = values[0].Substring(Scheme.Length).Trim();
                AuthenticationTicket ticket;
                if (_options.AccessTokenProvider != null)
                {
                    // A token the provider refuses (it throws) leaves the request anonymous.
                    var receiveContext = new Microsoft.Owin.Security.Infrastructure.AuthenticationTokenReceiveContext(context, token);
                    try
                    {
                        await _options.AccessTokenProvider.ReceiveAsync(receiveContext).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }

                    ticket = receiveContext.Ticket;
                }
                else
                {
                    ticket = _options.AccessTokenFormat.Unprotect(token);
                }

                if (ticket != null && ticket.Identity != null
                    && (!ticket.Properties.ExpiresUtc.HasValue || ticket.Properties.ExpiresUtc.Value > DateTimeOffset.UtcNow))
                {
                    context.Request.User = new ClaimsPrincipal(ticket.Identity);
                    // Host authentication (Web API's HostAuthenticationFilter) asks for the identity by this type.
                    context.Environment[AuthenticatedIdentityKeyPrefix + _options.AuthenticationType] = ticket.Identity;
                }
            }

            await Next.Invoke(context).ConfigureAwait(false);
        }

        /// <summary>
        /// Environment key prefix under which the identity of each authentication type is kept.
        /// </summary>
        public const string AuthenticatedIdentityKeyPrefix = "security.Identity.";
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
