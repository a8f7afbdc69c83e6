/*
 * Token request that carries a refresh token and a scope string.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class RefreshTokenRequest : TokenRequest
    {
        public string RefreshToken { get; set; }
        public string Scope { get; set; }
    }
}
