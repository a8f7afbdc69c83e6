/*
 * Turns refresh tokens into tickets and back for OWIN without generating any token itself. When a
 * token is created, the value already stored under "refresh_token" in the ticket's properties
 * becomes the token. When a token is received, the posted form is read and a new ticket is built
 * that carries that refresh token and the client_id.
 */
namespace Dratavo.HelpDesk.Service.Account.RestApi.Providers
{
    using System;
    using System.Security.Claims;
    using System.Threading.Tasks;

    using Dratavo.HelpDesk.Framework.Core;

    using log4net;

    using Microsoft.Owin;
    using Microsoft.Owin.Security;
    using Microsoft.Owin.Security.Infrastructure;

    public class CustomRefreshTokenProvider : IAuthenticationTokenProvider
    {
        public const string RefreshTokenPropertyName = "refresh_token";

        /// <summary>
        ///     Defines the Log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (CustomRefreshTokenProvider));


        /// <summary>
        /// The synchronous form throws, so only the async form can issue a token.
        /// </summary>
        public void Create(AuthenticationTokenCreateContext context)
        {
            throw new NotImplementedException();
        }

        public Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The indexer throws KeyNotFoundException if the ticket lacks a "refresh_token"
            // property.
            var refreshToken = context.Ticket.Properties.Dictionary[RefreshTokenPropertyName];

            context.SetToken(refreshToken);
            Log.TraceEnd();

            // No asynchronous work happens here, so an already completed task is returned.
            return Task.FromResult(0);
        }

        public void Receive(AuthenticationTokenReceiveContext context)
        {
            throw new NotImplementedException();
        }

        public async Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The name claim is set to the literal "refresh_token", not to a user.
            var identity = new ClaimsIdentity("JWT");

            identity.AddClaim(
                new Claim(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name",
                    RefreshTokenPropertyName));

            // The form body supplies the values copied into the ticket.
            IFormCollection form = await context.Request.ReadFormAsync();

            // 1800 seconds gives the ticket a 30-minute lifetime from now.
            var claimsProperties = new AuthenticationProperties
                                   {
                                       ExpiresUtc =
                                           new DateTimeOffset(
                                           DateTime.UtcNow.Add(TimeSpan.FromSeconds(1800d))),
                                       IssuedUtc = new DateTimeOffset(DateTime.UtcNow)
                                   };
            // The properties object is new, so Add cannot hit a duplicate key.
            claimsProperties.Dictionary.Add(
                RefreshTokenPropertyName,
                form[RefreshTokenPropertyName]);
            claimsProperties.Dictionary.Add("client_id", form["client_id"]);

            context.SetTicket(new AuthenticationTicket(identity, claimsProperties));
            Log.TraceEnd();
        }
    }
}
