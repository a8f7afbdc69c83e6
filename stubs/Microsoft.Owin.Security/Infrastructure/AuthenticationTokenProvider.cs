// Stands in for Microsoft.Owin.Security.Infrastructure.AuthenticationTokenProvider and its contexts (Microsoft.Owin.Security
// package): turns an authentication ticket into a token string (Create) and a token string back into a ticket (Receive).
namespace Microsoft.Owin.Security.Infrastructure
{
    using System.Threading.Tasks;

    public interface IAuthenticationTokenProvider
    {
        Task CreateAsync(AuthenticationTokenCreateContext context);

        Task ReceiveAsync(AuthenticationTokenReceiveContext context);
    }

    public class AuthenticationTokenProvider : IAuthenticationTokenProvider
    {
        /// <summary>
        /// Empty here, so Token stays null unless a subclass sets it; the public class runs its
        /// OnCreate callback instead.
        /// </summary>
        public virtual void Create(AuthenticationTokenCreateContext context)
        {
        }

        public virtual Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            Create(context);
            return Task.FromResult(0);
        }

        public virtual void Receive(AuthenticationTokenReceiveContext context)
        {
        }

        public virtual Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
            Receive(context);
            return Task.FromResult(0);
        }
    }

    public class AuthenticationTokenCreateContext
    {
        public AuthenticationTokenCreateContext(IOwinContext context, AuthenticationTicket ticket)
        {
            OwinContext = context;
            Ticket = ticket;
        }

        public IOwinContext OwinContext { get; }

        public AuthenticationTicket Ticket { get; }

        public string Token { get; private set; }

        public void SetToken(string token) => Token = token;
    }

    public class AuthenticationTokenReceiveContext
    {
        public AuthenticationTokenReceiveContext(IOwinContext context, string token)
        {
            OwinContext = context;
            Token = token;
        }

        public IOwinContext OwinContext { get; }

        public string Token { get; }

        public IOwinRequest Request => OwinContext.Request;

        public AuthenticationTicket Ticket { get; private set; }

        public void SetTicket(AuthenticationTicket ticket) => Ticket = ticket;
    }
}
