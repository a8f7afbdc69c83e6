// Stands in for Microsoft.Owin.OwinMiddleware of the Microsoft.Owin package: base of a middleware of the pipeline.
namespace Microsoft.Owin
{
    using System.Threading.Tasks;

    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }
}
