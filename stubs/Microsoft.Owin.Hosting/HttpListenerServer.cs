// Stands in for the OWIN server of the Microsoft.Owin.Host.HttpListener package: turns each HttpListener request into
// an OWIN environment, runs the application and writes the buffered response back.
namespace Microsoft.Owin.Hosting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed class HttpListenerServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<IDictionary<string, object>, Task> _app;
        private readonly string _pathBase;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();

        public HttpListenerServer(string url, Func<IDictionary<string, object>, Task> app)
        {
            string prefix = url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
            _listener.Prefixes.Add(prefix);
            _app = app;

            // The path of the prefix is the base path of every request; "+" and "*" hosts are not valid URIs.
            int pathStart = prefix.IndexOf('/', prefix.IndexOf("://", StringComparison.Ordinal) + 3);
            _pathBase = prefix.Substring(pathStart).TrimEnd('/');
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptRequests);
        }

        public void Dispose()
        {
            _stopping.Cancel();
            _listener.Close();
        }

        private async Task AcceptRequests()
        {
            while (!_stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (_stopping.IsCancellationRequested)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                var ignored = Task.Run(() => ProcessRequest(context));
            }
        }

        private async Task ProcessRequest(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Headers.AllKeys)
            {
                requestHeaders[name] = request.Headers.GetValues(name);
            }

            string path = request.Url.AbsolutePath;
            path = path.StartsWith(_pathBase, StringComparison.OrdinalIgnoreCase) ? path.Substring(_pathBase.Length) : path;
            var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            // The response is buffered whole and sent with its length once the application
            // returns; the package streams it as written.
            var responseBody = new MemoryStream();
            // owin.CallCancelled is the server's stop token here, so it does not fire when a
            // client disconnects, as it does in the package.
            var environment = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "owin.Version", "1.0" },
                { "owin.RequestMethod", request.HttpMethod },
                { "owin.RequestScheme", request.Url.Scheme },
                { "owin.RequestPathBase", _pathBase },
                { "owin.RequestPath", path.Length == 0 ? "/" : path },
                { "owin.RequestQueryString", request.Url.Query.TrimStart('?') },
                { "owin.RequestProtocol", "HTTP/" + request.ProtocolVersion },
                { "owin.RequestHeaders", requestHeaders },
                { "owin.RequestBody", request.InputStream },
                { "owin.ResponseHeaders", responseHeaders },
                { "owin.ResponseBody", responseBody },
                { "owin.CallCancelled", _stopping.Token },
                { "server.RemoteIpAddress", request.RemoteEndPoint?.Address.ToString() },
                { "server.IsLocal", request.IsLocal }
            };

            try
            {
                await _app(environment).ConfigureAwait(false);
                response.StatusCode = environment.TryGetValue("owin.ResponseStatusCode", out var status) ? (int)status : 200;
                if (environment.TryGetValue("owin.ResponseReasonPhrase", out var reason) && reason != null)
                {
                    response.StatusDescription = (string)reason;
                }

                foreach (var header in responseHeaders)
                {
                    if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    foreach (string value in header.Value)
                    {
                        response.AddHeader(header.Key, value);
                    }
                }
            }
            catch (Exception)
            {
                response.StatusCode = 500;
                responseBody.SetLength(0);
            }

            try
            {
                response.ContentLength64 = responseBody.Length;
                responseBody.Position = 0;
                await responseBody.CopyToAsync(response.OutputStream).ConfigureAwait(false);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }
    }
}
