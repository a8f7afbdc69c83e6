/*
 * Token request that carries an audience and a subject token.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class TokenExchangeTokenRequest : TokenRequest
    {
        public string Audience { get; set; }
        public string SubjectToken { get; set; }
    }
}
