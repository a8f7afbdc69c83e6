// Stands in for System.Web.Http.Owin.HttpMessageHandlerAdapter (Microsoft.AspNet.WebApi.Owin package): hands an OWIN
// request to Web API's HttpServer, with the OWIN user as the request's principal and the OWIN base path as the
// virtual path root, and copies the response back.
namespace System.Web.Http.Owin
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.Controllers;
    using System.Web.Http.Routing;
    using Microsoft.Owin;

    public class HttpMessageHandlerAdapter : OwinMiddleware, IDisposable
    {
        private readonly HttpServer _server;
        private readonly HttpMessageInvoker _invoker;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpServer server)
            : base(next)
        {
            _server = server ?? throw new ArgumentNullException(nameof(server));
            _invoker = new HttpMessageInvoker(server, false);
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            using (var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri))
            {
                request.Content = new StreamContent(owinRequest.Body ?? Stream.Null);
                foreach (var header in owinRequest.Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                request.Properties["MS_OwinEnvironment"] = context.Environment;
                request.SetRequestContext(new OwinRequestContext(context, request, _server.Configuration));
                Thread.CurrentPrincipal = owinRequest.User;

                // Every response is written back here; the package instead passes a 404 with no
                // matching route on to the next middleware.
                using (var response = await _invoker.SendAsync(request, owinRequest.CallCancelled).ConfigureAwait(false))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ReasonPhrase = response.ReasonPhrase;
                    var headers = response.Headers.AsEnumerable();
                    if (response.Content != null)
                    {
                        // Buffering first makes the content headers (Content-Length) final.
                        await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                        headers = headers.Concat(response.Content.Headers);
                    }

                    foreach (var header in headers)
                    {
                        context.Response.Headers.SetValues(header.Key, header.Value.ToArray());
                    }

                    if (response.Content != null)
                    {
                        await response.Content.CopyToAsync(context.Response.Body).ConfigureAwait(false);
                    }
                }
            }
        }

        public void Dispose()
        {
            _invoker.Dispose();
        }

        /// <summary>
        /// The principal lives in the OWIN environment, so authentication middleware and Web API see the same user.
        /// </summary>
        private sealed class OwinRequestContext : HttpRequestContext
        {
            private readonly IOwinContext _context;

            public OwinRequestContext(IOwinContext context, HttpRequestMessage request, HttpConfiguration configuration)
            {
                _context = context;
                Configuration = configuration;
                IsLocal = context.Request.IsLocal;
                Url = new UrlHelper(request);
                VirtualPathRoot = string.IsNullOrEmpty(context.Request.PathBase) ? "/" : context.Request.PathBase;
            }

            public override IPrincipal Principal
            {
                get { return _context.Request.User; }
                set
                {
                    _context.Request.User = value;
                    Thread.CurrentPrincipal = value;
                }
            }
        }
    }
}

namespace Owin
{
    using System.Web.Http;
    using System.Web.Http.Owin;

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.UseWebApi(new HttpServer(configuration));
        }

        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpServer httpServer)
        {
            return builder.Use(typeof(HttpMessageHandlerAdapter), httpServer);
        }
    }
}
