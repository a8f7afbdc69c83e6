namespace Dratavo.HelpDesk.Framework.Security.Formats
{
    using System;
    using System.Collections.Generic;
    using System.IdentityModel.Tokens.Jwt;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Cryptography;
    using log4net;
    using Microsoft.IdentityModel.Tokens;
    using Microsoft.Owin.Security;
    using Dratavo.HelpDesk.Framework.Security.Models;

    /// <summary>
    /// JSON web tokens signed with HMAC-SHA256: the ticket's "audience" property names the client whose base64url
    /// secret signs the token; a token is read back when it was signed for one of the known audiences and has not
    /// expired.
    /// </summary>
    public class CustomJwtFormat : ISecureDataFormat<AuthenticationTicket>
    {
        public const string AudiencePropertyKey = "audience";

        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomJwtFormat));

        public CustomJwtFormat(JwtAudience audience)
            : this(new[] { audience })
        {
        }

        public CustomJwtFormat(IEnumerable<JwtAudience> audiences)
        {
            if (audiences == null)
            {
                throw new ArgumentNullException(nameof(audiences));
            }

            // Null entries are dropped. If none are left, Protect throws for every ticket.
            Audiences = audiences.Where(audience => audience != null).ToList();
        }

        private IList<JwtAudience> Audiences { get; set; }

        /// <summary>
        /// A new random 256-bit secret, base64url encoded.
        /// </summary>
        public static string GenerateBase64Secret()
        {
            var key = new byte[32];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(key);
            }

            // Base64url, which SigningKey decodes with the same encoder. 32 bytes encode to 43
            // characters with no padding.
            return Base64UrlEncoder.Encode(key);
        }

        public string Protect(AuthenticationTicket data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            string audienceId;
            // The audience has to be in the ticket's properties dictionary, not in a claim.
            // TokenGenerator puts it there.
            if (!data.Properties.Dictionary.TryGetValue(AudiencePropertyKey, out audienceId) || string.IsNullOrWhiteSpace(audienceId))
            {
                throw new InvalidOperationException("The authentication ticket names no audience.");
            }

            // Client ids are compared ordinally and case-sensitively. If two audiences share an
            // id, the first one in the list signs.
            var audience = Audiences.FirstOrDefault(candidate => candidate.ClientId == audienceId);
            if (audience == null)
            {
                throw new InvalidOperationException("Unknown audience: " + audienceId);
            }

            var credentials = new SigningCredentials(SigningKey(audience), SecurityAlgorithms.HmacSha256);
            // When the ticket has no ExpiresUtc, the token has no exp. Unprotect then rejects it,
            // because the validation parameters leave an expiry required.
            var token = new JwtSecurityToken(
                null,
                audienceId,
                data.Identity.Claims,
                data.Properties.IssuedUtc?.UtcDateTime,
                data.Properties.ExpiresUtc?.UtcDateTime,
                credentials);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// Null when the token is malformed, expired, or signed for none of the audiences.
        /// </summary>
        public AuthenticationTicket Unprotect(string protectedText)
        {
            // ValidAudiences lists every client id, and IssuerSigningKeys holds one key per
            // non-empty secret. The library checks lifetime with its default clock skew of five
            // minutes, so a token is still read up to five minutes past exp.
            var parameters = new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidAudiences = Audiences.Select(audience => audience.ClientId).ToList(),
                IssuerSigningKeys = Audiences.Where(audience => !string.IsNullOrEmpty(audience.Base64Secret)).Select(SigningKey).ToList(),
                ValidateLifetime = true
            };

            // Only SecurityTokenException and ArgumentException (which covers null or empty text)
            // give a null result. Any other exception propagates.
            try
            {
                SecurityToken validatedToken;
                var principal = new JwtSecurityTokenHandler().ValidateToken(protectedText, parameters, out validatedToken);
                var jwt = (JwtSecurityToken)validatedToken;
                // ValidFrom is DateTime.MinValue when the token has no nbf, and that maps back to
                // a null IssuedUtc. Of several aud values, only the first is kept.
                var properties = new AuthenticationProperties
                {
                    IssuedUtc = jwt.ValidFrom == DateTime.MinValue ? null : jwt.ValidFrom,
                    ExpiresUtc = jwt.ValidTo
                };
                properties.Dictionary[AudiencePropertyKey] = jwt.Audiences.FirstOrDefault();
                return new AuthenticationTicket(new ClaimsIdentity(principal.Claims, "JWT"), properties);
            }
            catch (Exception exception) when (exception is SecurityTokenException || exception is ArgumentException)
            {
                // Logged at debug level with the library's message, not the token text.
                Log.Debug("Rejected token: " + exception.Message);
                return null;
            }
        }

        private static SecurityKey SigningKey(JwtAudience audience)
        {
            // Turns the stored base64url text back into the raw key bytes, the reverse of
            // GenerateBase64Secret.
            return new SymmetricSecurityKey(Base64UrlEncoder.DecodeBytes(audience.Base64Secret));
        }
    }
}
