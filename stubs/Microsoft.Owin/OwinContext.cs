// Stands in for Microsoft.Owin.IOwinContext/OwinContext/IOwinRequest/IOwinResponse of the Microsoft.Owin package:
// typed views over the OWIN environment dictionary (keys of the OWIN 1.0 specification).
namespace Microsoft.Owin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }

        IOwinRequest Request { get; }

        IOwinResponse Response { get; }

        Microsoft.Owin.Security.IAuthenticationManager Authentication { get; }
    }

    public interface IOwinRequest
    {
        string Method { get; }

        string Scheme { get; }

        string PathBase { get; }

        PathString Path { get; }

        string QueryString { get; }

        Uri Uri { get; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; set; }

        CancellationToken CallCancelled { get; }

        bool IsLocal { get; }

        IPrincipal User { get; set; }

        HostString Host { get; }

        IReadableStringCollection Query { get; }

        /// <summary>
        /// Reads the url-encoded form body once; later calls get the same form.
        /// </summary>
        Task<IFormCollection> ReadFormAsync();
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ReasonPhrase { get; set; }

        /// <summary>
        /// The Content-Type header of the response.
        /// </summary>
        string ContentType { get; set; }

        IHeaderDictionary Headers { get; }

        /// <summary>
        /// The stream the response body is written to; a middleware may put another in its place.
        /// </summary>
        Stream Body { get; set; }

        /// <summary>
        /// The Content-Length header of the response.
        /// </summary>
        long? ContentLength { get; }

        void Redirect(string location);
    }

    public class OwinContext : IOwinContext, IOwinRequest, IOwinResponse
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public IDictionary<string, object> Environment { get; private set; }

        public IOwinRequest Request => this;

        public IOwinResponse Response => this;

        public Microsoft.Owin.Security.IAuthenticationManager Authentication => new Microsoft.Owin.Security.AuthenticationManager(this);

        string IOwinRequest.Method => Get<string>("owin.RequestMethod");

        string IOwinRequest.Scheme => Get<string>("owin.RequestScheme");

        string IOwinRequest.PathBase => Get<string>("owin.RequestPathBase") ?? string.Empty;

        PathString IOwinRequest.Path => new PathString(Get<string>("owin.RequestPath") ?? string.Empty);

        string IOwinRequest.QueryString => Get<string>("owin.RequestQueryString") ?? string.Empty;

        Uri IOwinRequest.Uri
        {
            get
            {
                var request = Request;
                string[] host;
                request.Headers.TryGetValue("Host", out host);
                string query = request.QueryString.Length > 0 ? "?" + request.QueryString : string.Empty;
                // Without a Host header this stub uses localhost; the public request falls back to
                // the server's local IP address and port.
                return new Uri(request.Scheme + "://" + (host != null && host.Length > 0 ? host[0] : "localhost") + request.PathBase + request.Path + query);
            }
        }

        IHeaderDictionary IOwinRequest.Headers => new HeaderDictionary(Get<IDictionary<string, string[]>>("owin.RequestHeaders"));

        Stream IOwinRequest.Body
        {
            get { return Get<Stream>("owin.RequestBody"); }
            set { Environment["owin.RequestBody"] = value; }
        }

        CancellationToken IOwinRequest.CallCancelled => Environment.TryGetValue("owin.CallCancelled", out var value) ? (CancellationToken)value : CancellationToken.None;

        bool IOwinRequest.IsLocal => Environment.TryGetValue("server.IsLocal", out var value) && (bool)value;

        IPrincipal IOwinRequest.User
        {
            get { return Get<IPrincipal>("server.User"); }
            set { Environment["server.User"] = value; }
        }

        int IOwinResponse.StatusCode
        {
            get { return Environment.TryGetValue("owin.ResponseStatusCode", out var value) ? (int)value : 200; }
            set { Environment["owin.ResponseStatusCode"] = value; }
        }

        string IOwinResponse.ContentType
        {
            get { return ((IOwinResponse)this).Headers["Content-Type"]; }
            set { ((IOwinResponse)this).Headers["Content-Type"] = value; }
        }

        string IOwinResponse.ReasonPhrase
        {
            get { return Get<string>("owin.ResponseReasonPhrase"); }
            set { Environment["owin.ResponseReasonPhrase"] = value; }
        }

        IHeaderDictionary IOwinResponse.Headers => new HeaderDictionary(Get<IDictionary<string, string[]>>("owin.ResponseHeaders"));

        HostString IOwinRequest.Host => new HostString(Request.Headers.TryGetValue("Host", out var host) && host.Length > 0 ? host[0] : null);

        IReadableStringCollection IOwinRequest.Query => ReadableStringCollection.Parse(Request.QueryString);

        async Task<IFormCollection> IOwinRequest.ReadFormAsync()
        {
            if (!Environment.TryGetValue(FormKey, out var form))
            {
                // Disposing this reader also closes the request body stream; the public class
                // opens its reader with leaveOpen, so the body stays usable afterwards.
                using (var reader = new StreamReader(Request.Body ?? Stream.Null, System.Text.Encoding.UTF8))
                {
                    form = ReadableStringCollection.Parse(await reader.ReadToEndAsync().ConfigureAwait(false));
                }

                Environment[FormKey] = form;
            }

            return (IFormCollection)form;
        }

        void IOwinResponse.Redirect(string location)
        {
            Response.StatusCode = 302;
            Response.Headers["Location"] = location;
        }

        private const string FormKey = "Microsoft.Owin.Form#collection";

        Stream IOwinResponse.Body
        {
            get { return Get<Stream>("owin.ResponseBody"); }
            set { Environment["owin.ResponseBody"] = value; }
        }

        long? IOwinResponse.ContentLength => long.TryParse(Response.Headers["Content-Length"], out var length) ? length : null;

        private T Get<T>(string key)
        {
            return Environment.TryGetValue(key, out var value) ? (T)value : default(T);
        }
    }
}
