/*
 * Token request that adds only a scope string to the inherited fields.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class ClientCredentialsTokenRequest : TokenRequest
    {
        public string Scope { get; set; }
    }
}
