// Stands in for Microsoft.Owin.Security.AuthenticationTicket and ISecureDataFormat<T> of the Microsoft.Owin.Security
// package: an identity with its properties, and the format that turns it into a token and back.
namespace Microsoft.Owin.Security
{
    using System.Security.Claims;

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }

        public ClaimsIdentity Identity { get; private set; }

        public AuthenticationProperties Properties { get; private set; }
    }

    public interface ISecureDataFormat<TData>
    {
        string Protect(TData data);

        TData Unprotect(string protectedText);
    }
}
