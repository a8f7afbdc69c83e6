/*
 * Token request that carries an authorization code, its redirect URI and a PKCE code verifier.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class AuthorizationCodeTokenRequest : TokenRequest
    {
        public string Code { get; set; }
        public string RedirectUri { get; set; }
        public string CodeVerifier {  get; set; }
    }
}
