/*
 * Checks a bearer token string and returns its claims principal, throwing AuthenticationException
 * at the first check that fails. The token must parse as a JWT with a header and an allowed
 * algorithm. It must carry a valid signature from the configured signing certificate, name that
 * certificate's subject as issuer, name the configured audience, and fall within its lifetime as
 * judged by the injected clock. Its client_id must then name a configured client, and its
 * principal_type must be one of the supported values.
 */
using Microsoft.IdentityModel.Tokens;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Authentication;
using System.Security.Claims;

namespace Dratavo.CloudLink.Services.Api.OAuth
{
    public sealed class AccessTokenValidator
    {
        /// <summary>
        /// Matches the two values that AccessTokenProvider.Create accepts, and any other
        /// principal_type is rejected below.
        /// </summary>
        private static readonly ISet<string> SupportedPrincipalTypes = new HashSet<string>
        {
            "service",
            "user"
        };

        /// <summary>
        /// Compared exactly against the token header's alg value before signature validation runs.
        /// </summary>
        private static readonly ISet<string> SupportedAlgorithms = new HashSet<string>
        {
            "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
            "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256"
        };

        private readonly IAppConfigReader _appConfig;
        private readonly ITimeSupplier _timeSupplier;

        public AccessTokenValidator(IAppConfigReader appConfig, ITimeSupplier timeSupplier)
        {
            _appConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _timeSupplier = timeSupplier ?? throw new ArgumentNullException(nameof(timeSupplier));
        }

        public ClaimsPrincipal ValidateToken(string tokenText)
        {
            if (string.IsNullOrWhiteSpace(tokenText))
            {
                throw new AuthenticationException("Empty token has been supplied.");
            }

            var handler = new JwtSecurityTokenHandler();

            JwtSecurityToken jwt;
            try
            {
                jwt = handler.ReadToken(tokenText) as JwtSecurityToken;
            }
            catch (ArgumentException)
            {
                // ReadToken reports malformed text with an ArgumentException, which is re-thrown
                // as AuthenticationException so that callers see one failure type.
                throw new AuthenticationException("Invalid Token JSON format");
            }

            if (jwt == null)
            {
                throw new AuthenticationException("Token is not a JSON Web Token");
            }

            if (jwt.Header == null)
            {
                throw new AuthenticationException("Token header is null");
            }

            // The same certificate supplies the signing key and, through its subject name, the
            // expected issuer.
            var cert = _appConfig.GetSigningCertificate();

            var signingCredentials = OauthUtils.GetSigningCredentials(cert);

            if (!SupportedAlgorithms.Contains(jwt.Header.Alg))
            {
                throw new AuthenticationException($"Token signature algorithm has unexpected value: {jwt.Header.Alg}");
            }

            // LifetimeValidation replaces the handler's default lifetime check, so expiry is
            // judged by _timeSupplier rather than by the system clock.
            var validationParams = new TokenValidationParameters
            {
                IssuerSigningKey = signingCredentials.Key,
                ValidIssuer = cert.SubjectName.Name,
                ValidateIssuer = true,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                ValidateAudience = true,
                ValidAudience = _appConfig.GetAudience(),
                LifetimeValidator = LifetimeValidation
            };

            var claimsPrincipal = handler.ValidateToken(tokenText, validationParams, out _);

            if (claimsPrincipal == null)
            {
                throw new AuthenticationException("Token ClaimsPrincipal is null");
            }

            // The principal must carry exactly one client_id claim, and its value must equal the
            // Id of one configured client entry.
            var clientIdClaim = claimsPrincipal.Claims.Single(c => c.Type.Equals("client_id"))?.Value;
            var clientConfigEntry = _appConfig.GetCloudLinkClients().SingleOrDefault(c => c.Id.Equals(clientIdClaim));

            if (clientConfigEntry == null)
            {
                throw new AuthenticationException("Client ID not found");
            }

            var principalType = claimsPrincipal.FindClaim("principal_type");

            if (principalType == null)
            {
                throw new AuthenticationException("Principal type has not been supplied.");
            }

            if (!SupportedPrincipalTypes.Contains(principalType))
            {
                throw new AuthenticationException("Unsupported principal type has not been supplied.");
            }

            return claimsPrincipal;
        }

        /// <summary>
        /// The token handler calls this with the token's nbf and exp times, and a false result
        /// makes ValidateToken throw. A token missing either time is refused.
        /// </summary>
        private bool LifetimeValidation(DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters)
        {
            if (!notBefore.HasValue)
            {
                return false;
            }

            if (!expires.HasValue)
            {
                return false;
            }

            if (securityToken == null)
            {
                throw new ArgumentNullException(nameof(securityToken));
            }

            if (validationParameters == null)
            {
                throw new ArgumentNullException(nameof(validationParameters));
            }

            var now = _timeSupplier.GetUtcNow();

            // Both bounds are inclusive and have no tolerance. For nbf 10:00 and exp 11:00, a
            // clock reading of 11:00 passes and 11:00:01 fails.
            if (now < notBefore || now > expires)
            {
                return false;
            }

            return true;
        }
    }
}
