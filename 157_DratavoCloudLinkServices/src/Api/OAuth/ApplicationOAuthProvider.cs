/*
 * Runs the OWIN OAuth server's client check and grant steps, and leaves their results as claims on
 * Thread.CurrentPrincipal for AccessTokenProvider.Create to read. ValidateClientAuthentication
 * checks the client's Basic credentials against the configured clients and starts a new principal
 * holding client_id. GrantResourceOwnerCredentials authenticates a user through LDAP, using the
 * connection stored under the key sent as the first scope, and adds user claims.
 * GrantClientCredentials marks the principal as a service. Both grant methods add to the principal
 * that client validation set, so that step must come first on the same thread.
 */
using Microsoft.Owin.Security.OAuth;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Services.Api.Services;
using Dratavo.CloudLink.Services.DirectoryServices;
using Dratavo.CloudLink.Services.DirectoryServices.Deprecated;
using Dratavo.DirectoryServices;
using Dratavo.DirectoryServices.Model;
using System;
using System.Linq;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Services.Api.OAuth
{
    public class ApplicationOAuthProvider : OAuthAuthorizationServerProvider
    {
        private readonly IAppConfigReader _appConfig;
        private readonly IDirectoryService _directoryService;
        private readonly ILdapConnectionInfoRepository _ldapConnectionInfoRepository;

        public ApplicationOAuthProvider(
            IAppConfigReader appConfig,
            IDirectoryService directoryService,
            ILdapConnectionInfoRepository ldapConnectionInfoRepository)
        {
            _appConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _directoryService = directoryService ?? throw new ArgumentNullException(nameof(directoryService));
            _ldapConnectionInfoRepository = ldapConnectionInfoRepository ?? throw new ArgumentNullException(nameof(ldapConnectionInfoRepository));
        }

        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            // Credentials come from the Basic Authorization header.
            if (!context.TryGetBasicCredentials(out var clientId, out var clientSecret))
            {
                context.SetError("The clientId or client-secret is incorrect");
                return Task.FromResult(0);
            }

            var configClient = _appConfig.GetCloudLinkClients().FirstOrDefault(c => c.Id.Equals(clientId));

            if (configClient == null)
            {
                context.SetError("Invalid_Client", "The clientId or client-secret is incorrect");
                return Task.FromResult(0);
            }

            // The secret is hashed with the client's stored salt and the parameters 10000 and 42.
            // These must match the ones used to produce configClient.Hash, or every secret for
            // that client is refused.
            var hashedSecret = BouncyCastleHashing.PBKDF2_SHA256_GetHash(clientSecret, configClient.Salt, 10000, 42);

            if (configClient.Hash == hashedSecret)
            {
                // A fresh principal replaces whatever was on the thread, so claims left by an
                // earlier request are dropped before client_id is added.
                Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity());
                Thread.CurrentPrincipal.AddClaim("client_id", clientId);
                context.Validated();
            }
            else
            {
                context.Rejected();
            }

            return Task.FromResult(0);
        }

        public override Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // The first requested scope is taken as the key that LdapConnectionInfoRepository.Add
            // returned when the connection was stored. Any other scopes are ignored.
            var ldapConnectionKey = context.Scope.FirstOrDefault();
            if (ldapConnectionKey == null)
            {
                // Reported through SetError, so the client gets an OAuth error reply.
                context.SetError("invalid_grant", "Missing LDAP connection id.");
                return Task.FromResult(0);
            }

            // Entries leave the cache once their sliding period runs out, and after that the key
            // is reported as not found.
            var ldapConnectionInfo = _ldapConnectionInfoRepository.GetByKey(ldapConnectionKey);
            if (ldapConnectionInfo == null)
            {
                context.SetError("invalid_grant", $"LDAP connection info {ldapConnectionKey} not found.");
                return Task.FromResult(0);
            }

            // The stored connection settings are converted to an entity to open a directory
            // context for this authentication. The password is passed through
            // TextUtils.FromUnreadableString first.
            var user = _directoryService
                .CreateContext(ldapConnectionInfo.ToEntity())
                .Authenticate(context.UserName, TextUtils.FromUnreadableString(context.Password));

            if (user == null)
            {
                context.SetError("invalid_grant", "LDAP user authentication failed.");
                return Task.FromResult(0);
            }

            // The identity passed to Validated carries no claims. The user details go on
            // Thread.CurrentPrincipal instead, where token creation reads them.
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);

            context.Validated(identity);

            // principal_type "user" selects the user-token path in AccessTokenProvider.Create. A
            // user with no email address gets an empty email claim, so CreateUserToken still
            // receives a value.
            Thread.CurrentPrincipal.AddClaims(new System.Collections.Generic.Dictionary<string, string>
            {
                { "principal_type", "user" },
                { "name", user.UserName },
                { "email", user.EmailAddress ?? string.Empty },
                { "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn", user.UserPrincipalName }
            });

            return Task.FromResult(0);
        }

        public override Task GrantClientCredentials(OAuthGrantClientCredentialsContext context)
        {
            // Client credentials need no user lookup. client_id is already on the principal from
            // ValidateClientAuthentication, so only the service type is added.
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);

            context.Validated(identity);

            Thread.CurrentPrincipal.AddClaim("principal_type", "service");

            return Task.FromResult(0);
        }
    }
}
