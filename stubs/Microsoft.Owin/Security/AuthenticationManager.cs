// Stands in for Microsoft.Owin.Security.IAuthenticationManager of the Microsoft.Owin package: the request's
// authenticated user, as the authentication middleware left it in the OWIN environment ("server.User").
namespace Microsoft.Owin.Security
{
    using System.Security.Claims;

    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; set; }
    }

    internal sealed class AuthenticationManager : IAuthenticationManager
    {
        private readonly IOwinContext _context;

        public AuthenticationManager(IOwinContext context)
        {
            _context = context;
        }

        public ClaimsPrincipal User
        {
            get { return _context.Request.User as ClaimsPrincipal; }
            set { _context.Request.User = value; }
        }
    }
}
