/*
 * Requests to the host service are matched, in list order, against the mappings with
 * ServiceAdapterMapping.TryMatch. A match then passes through the virtual hooks in a fixed order:
 * CanPassthrough, then ValidateRequest, then SetRequestBody, then ProcessResponse. Subclasses
 * change the flow by overriding those hooks, and they use the static WriteResponse and
 * CopyResponseHeaders to build replies. Only the outgoing Authorization header depends on the
 * constructor: it is either the caller's own or a newly generated token.
 */
namespace Dratavo.HelpDesk.Framework.SelfHost.Middleware
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using log4net;
    using Microsoft.Owin;
    using Dratavo.HelpDesk.Framework.Security.Clients;
    using Dratavo.HelpDesk.Framework.Security.Models;
    using Dratavo.HelpDesk.Framework.SelfHost.Configuration;

    /// <summary>
    /// Answers the host service's requests that match one of its <see cref="Mappings"/> by passing them to another
    /// service: the request is validated, sent to the mapped route of the other service's connection with a HelpDesk
    /// token of the caller carrying the "Service" claim of the other service, and its response is passed back.
    /// Requests that match no mapping go on to the next middleware.
    /// </summary>
    public abstract class ServiceAdapterMiddleware : OwinMiddleware
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceAdapterMiddleware));

        /// <summary>
        /// These are the only content headers that WriteResponse copies from the other service's
        /// response. Any other content header, such as Content-Encoding, is dropped.
        /// </summary>
        private static readonly string[] ContentHeaders = { "Content-Type", "Content-Disposition", "Content-Length" };

        /// <summary>
        /// An adapter that passes the caller's own token to the other service.
        /// </summary>
        protected ServiceAdapterMiddleware(OwinMiddleware next, ServiceConfigSection hostServiceConfig, Func<IRestApiConnection> getConnection, IEnumerable<ServiceAdapterMapping> mappings)
            : this(next, hostServiceConfig, getConnection, mappings, true, null, null, null)
        {
        }

        /// <summary>
        /// A TokenGenerator exists only when an audience is given, and then serviceName becomes the
        /// value of the generated "Service" claim. The shorter constructor passes a null audience,
        /// so its adapters always forward the caller's Authorization header unchanged.
        /// </summary>
        protected ServiceAdapterMiddleware(OwinMiddleware next, ServiceConfigSection hostServiceConfig, Func<IRestApiConnection> getConnection, IEnumerable<ServiceAdapterMapping> mappings, bool requireAuthenticatedUser, JwtAudience oauthAudience, int? tokenDurationInSeconds, string serviceName)
            : base(next)
        {
            HostServiceConfig = hostServiceConfig ?? throw new ArgumentNullException(nameof(hostServiceConfig));
            GetConnection = getConnection ?? throw new ArgumentNullException(nameof(getConnection));
            // A null mapping sequence gives an empty list, so every request goes straight on to
            // the next middleware.
            Mappings = new List<ServiceAdapterMapping>(mappings ?? Enumerable.Empty<ServiceAdapterMapping>());
            RequireAuthenticatedUser = requireAuthenticatedUser;
            TokenGenerator = oauthAudience == null ? null : new TokenGenerator(oauthAudience, tokenDurationInSeconds);
            ServiceName = serviceName;
        }

        protected ServiceConfigSection HostServiceConfig { get; }

        protected IList<ServiceAdapterMapping> Mappings { get; }

        private Func<IRestApiConnection> GetConnection { get; }

        private bool RequireAuthenticatedUser { get; }

        private ITokenGenerator TokenGenerator { get; }

        private string ServiceName { get; }

        public override async Task Invoke(IOwinContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The path includes PathBase because mapping templates begin with the configured end
            // point. For example, PathBase "/system" and Path "/tickets/5" give
            // "/system/tickets/5", which matches EndPoint "/system" with SourceRoute
            // "tickets/{id}".
            var path = context.Request.PathBase + context.Request.Path;
            var requestValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            ServiceAdapterMapping mapping = null;
            string subRoute = null;
            // The first matching mapping wins. A specific route must therefore come before a
            // broader one that maps sub-routes, or the broader one captures it.
            foreach (var candidate in Mappings)
            {
                requestValues.Clear();
                if (candidate.TryMatch(context.Request.Method, path, requestValues, out subRoute))
                {
                    mapping = candidate;
                    break;
                }
            }

            // An unmatched request, or one a subclass declines, is left untouched for the next
            // middleware to answer.
            if (mapping == null || !CanPassthrough(context.Request.Uri, context.Request.Headers, mapping, requestValues))
            {
                await Next.Invoke(context);
                return;
            }

            // A non-null error ends the request here, and nothing is sent to the other service.
            // The error response is disposed once it has been written.
            var error = ValidateRequest(context, mapping, requestValues);
            if (error != null)
            {
                using (error)
                {
                    await WriteResponse(context, error);
                }

                return;
            }

            // The destination is relative, and the connection resolves it against its own base
            // URI. For example, DestinationRoute "api/items/{id}" with id "a b" and sub-route
            // "notes" gives "api/items/a%20b/notes", plus any mapped query string.
            var destination = mapping.BuildDestinationPath(requestValues, subRoute) + MapQueryString(context, mapping);
            using (var outgoingRequest = new HttpRequestMessage(new HttpMethod(context.Request.Method), new Uri(destination, UriKind.Relative)))
            {
                await SetRequestBody(context, outgoingRequest, mapping, requestValues);
                // Without a token generator, the caller's header is parsed and sent as it is.
                // Otherwise a new Bearer token is built from the caller's identity.
                outgoingRequest.Headers.Authorization = TokenGenerator == null
                    ? AuthenticationHeaderValue.Parse(context.Request.Headers["Authorization"])
                    : new AuthenticationHeaderValue("Bearer", GetRequestToken(context.Request.User?.Identity));
                // The delegate is called for each forwarded request, after the body and header are
                // ready.
                var connection = GetConnection();
                Log.DebugFormat("{0} {1} answered by {2} {3}", context.Request.Method, path, connection.RestApiConfig.Name, destination);
                // The other service's response is disposed only after ProcessResponse has finished
                // writing it to the caller.
                using (var incomingResponse = await connection.SendAsync(outgoingRequest))
                {
                    await ProcessResponse(context, incomingResponse, mapping, requestValues);
                }
            }
        }

        /// <summary>
        /// Whether the mapped request is passed on; otherwise the host service answers it itself.
        /// </summary>
        protected virtual bool CanPassthrough(Uri requestUri, IHeaderDictionary requestHeaders, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            // By default every matched request is passed on. Overrides can inspect the URI,
            // headers or route values to keep some requests local.
            return true;
        }

        /// <summary>
        /// The error response for a request that may not be passed on, or null: without an authenticated caller,
        /// when one is required, 401.
        /// </summary>
        protected virtual HttpResponseMessage ValidateRequest(IOwinContext context, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var identity = context.Request.User?.Identity;
            // This check applies only when the constructor required an authenticated user, which
            // the shorter constructor always does.
            return RequireAuthenticatedUser && (identity == null || !identity.IsAuthenticated)
                ? new HttpResponseMessage(HttpStatusCode.Unauthorized)
                : null;
        }

        /// <summary>
        /// Passes the incoming body, with its content type, to the outgoing request.
        /// </summary>
        protected virtual async Task SetRequestBody(IOwinContext context, HttpRequestMessage outgoingRequest, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (outgoingRequest == null)
            {
                throw new ArgumentNullException(nameof(outgoingRequest));
            }

            var body = context.Request.Body;
            // GET and HEAD requests are sent without content, even when the incoming request has a
            // body stream.
            if (body == null || outgoingRequest.Method == HttpMethod.Get || outgoingRequest.Method == HttpMethod.Head)
            {
                return;
            }

            // A seekable body is rewound so that bytes already read by earlier middleware are
            // still forwarded. A non-seekable body is copied from its current position.
            if (body.CanSeek)
            {
                body.Seek(0, SeekOrigin.Begin);
            }

            // The whole body is buffered in memory. ByteArrayContent then reports the buffer's
            // length as the outgoing Content-Length.
            var buffer = new MemoryStream();
            await body.CopyToAsync(buffer);
            outgoingRequest.Content = new ByteArrayContent(buffer.ToArray());
            string[] contentType;
            // The caller's Content-Type values are added without validation, so they reach the
            // other service exactly as received.
            if (context.Request.Headers.TryGetValue("Content-Type", out contentType) && contentType.Length > 0)
            {
                outgoingRequest.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
        }

        /// <summary>
        /// Passes the other service's response back to the caller.
        /// </summary>
        protected virtual Task ProcessResponse(IOwinContext context, HttpResponseMessage incomingResponse, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            return WriteResponse(context, incomingResponse);
        }

        /// <summary>
        /// A HelpDesk token of the caller's claims with the "Service" claim of the other service.
        /// </summary>
        protected string GetRequestToken(IIdentity identity)
        {
            // An identity that is not a ClaimsIdentity is wrapped in one, so the token generator
            // always receives claims. This method relies on a token generator, which exists only
            // when an audience was configured.
            var claimsIdentity = identity as ClaimsIdentity ?? new ClaimsIdentity(identity);
            return TokenGenerator.GenerateHelpDeskToken(claimsIdentity, new Claim("Service", ServiceName));
        }

        /// <summary>
        /// Writes the status, content headers and content of the response to the caller.
        /// </summary>
        protected static async Task WriteResponse(IOwinContext context, HttpResponseMessage response)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // The caller receives the other service's status code and reason phrase. A response
            // without content ends after these are set.
            context.Response.StatusCode = (int)response.StatusCode;
            context.Response.ReasonPhrase = response.ReasonPhrase;
            if (response.Content == null)
            {
                return;
            }

            // The content is read completely before any header is written, because the body length
            // is needed for Content-Length.
            var content = await response.Content.ReadAsByteArrayAsync();
            // Only content headers are copied here. Subclasses that want the response's other
            // headers call CopyResponseHeaders themselves.
            foreach (var header in response.Content.Headers.Where(header => ContentHeaders.Contains(header.Key, StringComparer.OrdinalIgnoreCase)))
            {
                context.Response.Headers.SetValues(header.Key, header.Value.ToArray());
            }

            // Content-Length is set from the bytes actually read. This overrides any copied value,
            // so the header matches what is written.
            context.Response.Headers["Content-Length"] = content.Length.ToString(System.Globalization.CultureInfo.InvariantCulture);
            await context.Response.Body.WriteAsync(content, 0, content.Length);
        }

        /// <summary>
        /// Copies the headers of the other service's response (not those of its content, nor the hop-by-hop ones) to the
        /// caller's response, for a response whose content is written anew.
        /// </summary>
        protected static void CopyResponseHeaders(HttpResponseMessage incomingResponse, IOwinResponse response)
        {
            if (incomingResponse == null)
            {
                throw new ArgumentNullException(nameof(incomingResponse));
            }

            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // Hop-by-hop headers describe only the connection to the other service, so they are
            // not copied to the caller's response.
            foreach (var header in incomingResponse.Headers.Where(header => !HopByHopHeaders.Contains(header.Key, StringComparer.OrdinalIgnoreCase)))
            {
                response.Headers.SetValues(header.Key, header.Value.ToArray());
            }
        }

        /// <summary>
        /// These names are compared case-insensitively against the incoming response's headers.
        /// </summary>
        private static readonly string[] HopByHopHeaders = { "Connection", "Keep-Alive", "Transfer-Encoding", "Upgrade" };

        /// <summary>
        /// The query string is split into raw pairs and filtered by name. A name is unescaped
        /// before comparison, while each kept pair is passed on unchanged. For example,
        /// "a=1&amp;b=2&amp;c" with QueryParameters ["b", "c"] gives "?b=2&amp;c". When no pair
        /// remains, the result is empty, so no lone "?" is sent.
        /// </summary>
        private static string MapQueryString(IOwinContext context, ServiceAdapterMapping mapping)
        {
            if (!mapping.MapQueryString || string.IsNullOrEmpty(context.Request.QueryString))
            {
                return string.Empty;
            }

            var parameters = context.Request.QueryString.Split('&')
                .Where(pair => mapping.QueryParameters == null || mapping.QueryParameters.Contains(Uri.UnescapeDataString(pair.Split('=')[0]), StringComparer.OrdinalIgnoreCase))
                .ToList();
            return parameters.Count == 0 ? string.Empty : "?" + string.Join("&", parameters);
        }
    }
}
