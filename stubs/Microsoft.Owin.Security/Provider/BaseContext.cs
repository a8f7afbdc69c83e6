// Stands in for Microsoft.Owin.Security.Provider.BaseContext<TOptions> of the Microsoft.Owin.Security package: the
// request, response and options a provider callback sees.
namespace Microsoft.Owin.Security.Provider
{
    public abstract class BaseContext<TOptions>
    {
        protected BaseContext(IOwinContext context, TOptions options)
        {
            OwinContext = context;
            Options = options;
        }

        public IOwinContext OwinContext { get; }

        public TOptions Options { get; }

        public IOwinRequest Request => OwinContext.Request;

        public IOwinResponse Response => OwinContext.Response;
    }
}
