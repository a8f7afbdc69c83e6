namespace Dratavo.HelpDesk.Framework.SelfHost.Swagger
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Description;
    using Swashbuckle.Swagger;

    /// <summary>
    /// Serves the Swagger document of a service at swagger/docs/{ApiVersion}: its Web API routes with their XML
    /// summaries, the routes its service adapters proxy to other services, and the <see cref="ServiceClaimFilter"/>'s
    /// marks of internal endpoints.
    /// </summary>
    public class SwaggerStartup
    {
        public string ApiVersion { get; set; } = "v1";

        public void ConfigureSwagger(HttpConfiguration config, string xmlCommentsPath, XmlDocumentationReader xmlReader, params SwaggerServiceAdapter[] serviceAdapters)
        {
            // The document is rebuilt on every request to this route; nothing is cached between
            // requests.
            config.Routes.MapHttpRoute("swagger_docs", "swagger/docs/" + ApiVersion, null, null,
                new SwaggerDocsHandler(() => BuildDocument(config.Services.GetApiExplorer(), xmlCommentsPath, xmlReader, serviceAdapters)));
        }

        private static SwaggerDocument BuildDocument(IApiExplorer apiExplorer, string xmlCommentsPath, XmlDocumentationReader xmlReader, IEnumerable<SwaggerServiceAdapter> serviceAdapters)
        {
            // Paths are kept sorted by key, so their order in the output does not follow route
            // registration order.
            var document = new SwaggerDocument { paths = new SortedDictionary<string, PathItem>() };
            foreach (var apiDescription in apiExplorer.ApiDescriptions)
            {
                var action = apiDescription.ActionDescriptor as ReflectedHttpActionDescriptor;
                // Trailing slashes are trimmed so "items/" and "items" share one path entry, and
                // an empty template becomes "/". Actions that are not reflected get no summary.
                AddOperation(document, "/" + apiDescription.Route.RouteTemplate.TrimEnd('/'), apiDescription.HttpMethod.Method,
                    action == null ? null : xmlReader?.GetSummary(xmlCommentsPath, action.MethodInfo));
            }

            // A null adapter array, null adapters and adapters without mappings are all skipped.
            foreach (var mapping in (serviceAdapters ?? Enumerable.Empty<SwaggerServiceAdapter>()).Where(adapter => adapter?.Mappings != null).SelectMany(adapter => adapter.Mappings))
            {
                // Adapter routes are always listed as POST and replace any Web API POST already
                // recorded for the same path.
                AddOperation(document, mapping.SourcePath, "POST", mapping.Name);
                if (mapping.IsInternal)
                {
                    // The post operation exists here because AddOperation has just set it for this
                    // path.
                    document.paths[mapping.SourcePath].post.vendorExtensions["x-dratavo-internal"] = "true";
                }
            }

            // Applied only after every path is added, so it sees adapter routes as well as Web API
            // routes.
            new ServiceClaimFilter().Apply(document, new SchemaRegistry(), apiExplorer);
            return document;
        }

        /// <summary>
        /// Sets the operation for one method on a path. A later call with the same path and method
        /// overwrites the earlier one. Methods other than the seven below still create the path
        /// entry but add no operation.
        /// </summary>
        private static void AddOperation(SwaggerDocument document, string path, string method, string summary)
        {
            PathItem pathItem;
            if (!document.paths.TryGetValue(path, out pathItem))
            {
                document.paths[path] = pathItem = new PathItem();
            }

            var operation = new Operation { summary = summary };
            switch (method)
            {
                case "GET": pathItem.get = operation; break;
                case "PUT": pathItem.put = operation; break;
                case "POST": pathItem.post = operation; break;
                case "DELETE": pathItem.delete = operation; break;
                case "OPTIONS": pathItem.options = operation; break;
                case "HEAD": pathItem.head = operation; break;
                case "PATCH": pathItem.patch = operation; break;
            }
        }

        /// <summary>
        /// Answers every request with the document as JSON and status 200, whatever the request
        /// holds.
        /// </summary>
        private class SwaggerDocsHandler : HttpMessageHandler
        {
            private readonly System.Func<SwaggerDocument> _buildDocument;

            public SwaggerDocsHandler(System.Func<SwaggerDocument> buildDocument)
            {
                _buildDocument = buildDocument;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new ObjectContent<SwaggerDocument>(_buildDocument(), new JsonMediaTypeFormatter())
                });
            }
        }
    }
}
