/*
 * Authorization request extended with a grant type string.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class TokenRequest : AuthorizationRequest
    {
        public string GrantType { get; set; }
    }
}
