/*
 * Issues and reads access tokens for the OWIN OAuth server. Create reads the claims that
 * ApplicationOAuthProvider left on Thread.CurrentPrincipal during client validation and grant
 * handling, then asks AccessTokenFactory for a service or user token. Receive turns an incoming
 * token string back into an authentication ticket through AccessTokenValidator. Create therefore
 * depends on those earlier steps having run first on the same thread.
 */
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using System;
using System.Threading;

namespace Dratavo.CloudLink.Services.Api.OAuth
{
    public class AccessTokenProvider : AuthenticationTokenProvider
    {
        private readonly AccessTokenFactory _accessTokenHandler;
        private readonly AccessTokenValidator _accessTokenValidator;

        public AccessTokenProvider(AccessTokenFactory accessTokenFactory, AccessTokenValidator accessTokenValidator)
        {
            _accessTokenHandler = accessTokenFactory ?? throw new ArgumentNullException(nameof(accessTokenFactory));
            _accessTokenValidator = accessTokenValidator ?? throw new ArgumentNullException(nameof(accessTokenValidator));
        }

        public override void Create(AuthenticationTokenCreateContext context)
        {
            // principal_type is added by GrantClientCredentials ("service") or by
            // GrantResourceOwnerCredentials ("user"), and a missing or blank value stops token
            // creation here.
            var principalType = Thread.CurrentPrincipal.FindClaim("principal_type");

            if (string.IsNullOrWhiteSpace(principalType))
            {
                throw new InvalidOperationException("The principal type is not supplied.");
            }

            string token;
            // The comparisons are ordinal and case-sensitive, so "Service" is rejected below as an
            // invalid type.
            if (principalType.Equals("service"))
            {
                token = _accessTokenHandler.CreateServiceToken(Thread.CurrentPrincipal.FindClaim("client_id"));
            }
            else if (principalType.Equals("user"))
            {
                // A user token needs client_id plus the name, email and UPN claims that
                // GrantResourceOwnerCredentials wrote to the principal.
                var claims = Thread.CurrentPrincipal.GetClaims();
                token = _accessTokenHandler.CreateUserToken(
                    claims["client_id"],
                    claims["name"],
                    claims["email"],
                    claims["http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn"]);
            }
            else
            {
                throw new InvalidOperationException($"Invalid principal type '{principalType}' supplied.");
            }

            context.SetToken(token);
        }

        public override void Receive(AuthenticationTokenReceiveContext context)
        {
            var ticket = _accessTokenValidator.ValidateToken(context.Token).GetClaimsIdentity();
            // The identity is rebuilt with principal_type as its role claim type, so role checks
            // such as IsInRole("user") test that claim. The ticket gets empty properties.
            context.SetTicket(new AuthenticationTicket(new System.Security.Claims.ClaimsIdentity(
                ticket.Claims, ticket.AuthenticationType, ticket.NameClaimType, "principal_type"), new AuthenticationProperties()));
        }
    }
}
