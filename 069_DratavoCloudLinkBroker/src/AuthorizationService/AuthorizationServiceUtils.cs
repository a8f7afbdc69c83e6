/*
 * Builds IdentityServer client definitions for the client-credentials flow after checking the
 * inputs.
 */
using Dratavo.IdentityServer4.Models;
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Dratavo.CloudLink.Broker.AuthorizationService
{
    internal static class AuthorizationServiceUtils
    {
        /// <summary>
        /// Throws ArgumentException for a null, empty or whitespace id, secret or audience, and
        /// ArgumentNullException for null claims. The lifetime in seconds is passed through
        /// unchecked. The audience becomes the only allowed scope.
        /// </summary>
        public static Client CreateClient(
            string clientId,
            string secret,
            string audience,
            ICollection<Claim> claims,
            int accessTokenLifetimeSeconds)
        {
            if (String.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentException(nameof(clientId));
            }

            if (String.IsNullOrWhiteSpace(secret))
            {
                throw new ArgumentException(nameof(secret));
            }

            if (String.IsNullOrWhiteSpace(audience))
            {
                throw new ArgumentException(nameof(audience));
            }

            if (claims == null)
            {
                throw new ArgumentNullException(nameof(claims));
            }

            // An empty ClientClaimsPrefix keeps client claim types in issued tokens exactly as
            // supplied, instead of adding a prefix.
            var client = new Client
            {
                ClientId = clientId,
                AllowedGrantTypes = GrantTypes.ClientCredentials,
                ClientSecrets = { new Secret(secret) },
                AllowedScopes = { audience },
                AccessTokenLifetime = accessTokenLifetimeSeconds,
                ClientClaimsPrefix = string.Empty
            };

            // Each claim is copied by type and value only. Other properties of the source Claim
            // are not carried over.
            foreach (Claim claim in claims)
            {
                client.Claims.Add(new ClientClaim(claim.Type, claim.Value));
            }

            return client;
        }
    }
}
