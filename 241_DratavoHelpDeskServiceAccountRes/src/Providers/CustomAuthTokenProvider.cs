/*
 * Turns an incoming authorization-code request into an OWIN authentication ticket, and supports
 * only asynchronous receipt; the create methods and synchronous receive throw
 * NotSupportedException. The ticket pairs a fixed name claim with a 30-minute lifetime and copies
 * the posted code, client_id and redirect_uri form fields into its properties.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Account.RestApi.Providers
{
    public class CustomAuthTokenProvider : IAuthenticationTokenProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomAuthTokenProvider));

        /// <summary>
        /// Each key serves twice: it names the form field to read and the ticket property it is
        /// stored under.
        /// </summary>
        public const string CodePropertyName = "code";
        public const string ClientIdPropertyName = "client_id";
        public const string RedirectUriPropertyName = "redirect_uri";

        public void Create(AuthenticationTokenCreateContext context)
        {
            throw new NotSupportedException();
        }

        public Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            throw new NotSupportedException();
        }

        public void Receive(AuthenticationTokenReceiveContext context)
        {
            throw new NotSupportedException();
        }

        public async Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
            Log.TraceBegin();

            if(context == null)
            {
                throw new ArgumentNullException("context");
            }

            var identity = new ClaimsIdentity("JWT");
            identity.AddClaim(new Claim(ClaimTypes.Name, "authorization_code"));

            var form = await context.Request.ReadFormAsync();
            // Expiry is 1800 seconds, i.e. 30 minutes after issue; UtcNow is read twice, so the
            // two stamps can differ slightly.
            var properties = new AuthenticationProperties
            {
                ExpiresUtc = new DateTimeOffset(DateTime.UtcNow.Add(TimeSpan.FromSeconds(1800))),
                IssuedUtc = new DateTimeOffset(DateTime.UtcNow)
            };

            // Form values are copied as received, with no check that they are present or
            // non-empty.
            properties.Dictionary.Add(CodePropertyName, form[CodePropertyName]);
            properties.Dictionary.Add(ClientIdPropertyName, form[ClientIdPropertyName]);
            properties.Dictionary.Add(RedirectUriPropertyName, form[RedirectUriPropertyName]);

            // Setting the ticket hands the result back to the OWIN middleware that invoked this
            // provider.
            context.SetTicket(new AuthenticationTicket(identity, properties));

            Log.TraceEnd();
        }
    }
}
