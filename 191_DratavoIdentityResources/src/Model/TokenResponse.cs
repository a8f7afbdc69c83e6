/*
 * Token endpoint response built from raw text, from an exception, or from an HTTP status with a
 * reason and content. Its properties read named fields such as access_token through the TryGet
 * helpers inherited from AuthorizationResponse.
 */
using System.Net;

namespace Dratavo.Identity.Resources.Model
{
    public class TokenResponse : AuthorizationResponse
    {
        public TokenResponse(string raw) : base(raw) { }
        public TokenResponse(Exception exception) : base(exception) { }
        public TokenResponse(HttpStatusCode statusCode, string reason, string content)
            : base(statusCode, reason, content)
        {
        }

        public string AccessToken => TryGet("access_token");
        /// <summary>
        /// Returns 0 when expires_in is missing or is not an integer: "3600" gives 3600, and "abc"
        /// gives 0.
        /// </summary>
        public int ExpiresIn
        {
            get
            {
                var expiresIn = TryGet("expires_in");
                if (expiresIn != null && int.TryParse(expiresIn, out var value))
                {
                    return value;
                }

                return 0;
            }
        }

        public IEnumerable<string> ConsentedScopes => TryGetStringArray("scope");
        public int RequestBatchSize => TryGetInteger("request_batch_size");
        public string IdentityToken => TryGet("id_token");
        public string TokenType => TryGet("token_type");
        public string RefreshToken => TryGet("refresh_token");
        public string ErrorDescription => TryGet("error_description");
    }
}
