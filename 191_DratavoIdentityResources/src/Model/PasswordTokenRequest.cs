/*
 * Token request that carries a user name, a password and a scope.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class PasswordTokenRequest : TokenRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Scope {  get; set; }
    }
}
