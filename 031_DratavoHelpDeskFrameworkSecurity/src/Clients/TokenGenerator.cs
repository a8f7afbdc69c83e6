namespace Dratavo.HelpDesk.Framework.Security.Clients
{
    using System;
    using System.Linq;
    using System.Security.Claims;
    using Microsoft.Owin.Security;
    using Dratavo.HelpDesk.Framework.Security.Formats;
    using Dratavo.HelpDesk.Framework.Security.Models;

    /// <summary>
    /// HelpDesk tokens: the identity's claims and the added ones, signed for the HelpDesk client as the services
    /// read their bearer tokens, valid for the configured number of seconds (an hour when none is set).
    /// </summary>
    public class TokenGenerator : ITokenGenerator
    {
        public TokenGenerator(JwtAudience audience, int? tokenDurationInSeconds)
        {
            Audience = audience ?? throw new ArgumentNullException(nameof(audience));
            TokenDuration = TimeSpan.FromSeconds(tokenDurationInSeconds ?? 3600);
        }

        private JwtAudience Audience { get; }

        private TimeSpan TokenDuration { get; }

        public string GenerateHelpDeskToken(ClaimsIdentity identity, params Claim[] additionalClaims)
        {
            return GenerateHelpDeskToken(identity, TokenDuration, additionalClaims);
        }

        /// <summary>
        /// This duration replaces the configured one for this token only.
        /// </summary>
        public string GenerateHelpDeskToken(ClaimsIdentity identity, int tokenDurationInSeconds, params Claim[] additionalClaims)
        {
            return GenerateHelpDeskToken(identity, TimeSpan.FromSeconds(tokenDurationInSeconds), additionalClaims);
        }

        private string GenerateHelpDeskToken(ClaimsIdentity identity, TimeSpan tokenDuration, params Claim[] additionalClaims)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Claims are rebuilt from type and value alone, so the source claims' issuer and
            // properties are dropped. A null additionalClaims adds none.
            var claims = identity.Claims.Select(claim => new Claim(claim.Type, claim.Value)).Concat(additionalClaims ?? new Claim[0]);
            // Protect writes these as the token's nbf and exp.
            var properties = new AuthenticationProperties { IssuedUtc = DateTimeOffset.UtcNow, ExpiresUtc = DateTimeOffset.UtcNow.Add(tokenDuration) };
            // Protect signs with the secret of the audience named here and throws when that
            // audience is unknown. Audience.ClientId is the format's only audience, so it always
            // matches.
            properties.Dictionary[CustomJwtFormat.AudiencePropertyKey] = Audience.ClientId;
            return new CustomJwtFormat(Audience).Protect(new AuthenticationTicket(new ClaimsIdentity(claims, "JWT"), properties));
        }
    }
}
