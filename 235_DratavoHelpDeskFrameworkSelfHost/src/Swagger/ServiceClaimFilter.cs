/*
 * Marks operations in a generated Swagger document with the vendor extension "x-dratavo-internal"
 * when their Web API action requires a claim of type "Service". Apply walks every API description,
 * checks the action's own attributes and then its controller's, and hands each match to
 * AddVendorExtension. That method finds the Swagger path from the route template and the operation
 * from the HTTP method. If either check matches twice, the second write overwrites the same value.
 */
namespace Dratavo.HelpDesk.Framework.SelfHost.Swagger
{
    using System.Linq;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Description;
    using log4net;
    using Dratavo.HelpDesk.Framework.RestApi.Security;
    using Dratavo.HelpDesk.Framework.Core;
    using Swashbuckle.Swagger;

    /// <summary>
    /// Marks endpoints that need the "Service" claim with x-dratavo-internal in the generated
    /// Swagger document.
    /// </summary>
    public class ServiceClaimFilter : IDocumentFilter
    {
        /// <summary>
        /// Private Constants :- Holds Logger Instance
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceClaimFilter));

        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            Log.TraceBegin();
            // With a null document or explorer, nothing is marked, but the trace calls still run.
            if (swaggerDoc != null && apiExplorer != null)
            {
                foreach (ApiDescription apiDescription in apiExplorer.ApiDescriptions)
                {
                    HttpControllerDescriptor controllerDescriptor = apiDescription.ActionDescriptor.ControllerDescriptor;

                    // An action marked AllowAnonymous is never tagged, even if it or its
                    // controller carries a Service claim attribute.
                    if (!apiDescription.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>(false).Any())
                    {
                        if (apiDescription.ActionDescriptor.GetCustomAttributes<ClaimAuthorizeAttribute>(false).Any(c => c.ClaimType == "Service"))
                        {
                            AddVendorExtension(swaggerDoc, apiDescription);
                        }

                        // A controller-level claim counts only when the action does not override
                        // authorization.
                        if (!apiDescription.ActionDescriptor.GetCustomAttributes<OverrideAuthorizationAttribute>(false).Any())
                        {
                            if (controllerDescriptor.GetCustomAttributes<ClaimAuthorizeAttribute>(false).Any(c => c.ClaimType == "Service"))
                            {
                                AddVendorExtension(swaggerDoc, apiDescription);
                            }
                        }
                    }
                }
            }

            Log.TraceEnd();
        }

        private static void AddVendorExtension(SwaggerDocument swaggerDoc, ApiDescription apiDescription)
        {
            // Swagger path keys start with a slash and have no trailing one, so route template
            // "api/tickets/{id}/" becomes "/api/tickets/{id}". Routes with no matching path are
            // skipped.
            string key = "/" + apiDescription.Route.RouteTemplate.TrimEnd('/');
            if (swaggerDoc.paths.ContainsKey(key))
            {
                // Methods other than the seven listed, such as TRACE, are left unmarked.
                switch (apiDescription.HttpMethod.Method)
                {
                    case "HEAD":
                        swaggerDoc.paths[key].head.vendorExtensions["x-dratavo-internal"] = "true";
                        break;
                    case "GET":
                        swaggerDoc.paths[key].get.vendorExtensions["x-dratavo-internal"] = "true";
                        break;
                    case "PUT":
                        swaggerDoc.paths[key].put.vendorExtensions["x-dratavo-internal"] = "true";
                        break;
                    case "POST":
                        swaggerDoc.paths[key].post.vendorExtensions["x-dratavo-internal"] = "true";
                        break;
                    case "DELETE":
                        swaggerDoc.paths[key].delete.vendorExtensions["x-dratavo-internal"] = "true";
                        break;
                    case "PATCH":
                        swaggerDoc.paths[key].patch.vendorExtensions["x-dratavo-internal"] = "true";
                        break;
                    case "OPTIONS":
                        swaggerDoc.paths[key].options.vendorExtensions["x-dratavo-internal"] = "true";
                        break;
                }
            }
        }
    }
}
