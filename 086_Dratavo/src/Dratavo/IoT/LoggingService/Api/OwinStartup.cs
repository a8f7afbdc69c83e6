using System.Web.Http;

using NSwag.AspNet.Owin;

using Owin;

using Dratavo.IoT.LoggingService.Api.OwinMiddleware;

using Unity;
using Unity.AspNet.WebApi;

namespace Dratavo.IoT.LoggingService.Api
{
    /// <summary>
    /// Configures Asp.Net host to enable swagger and Microsoft Web Api for REST services.
    /// </summary>
    public class OwinStartup
    {
        private readonly UnityContainer unityContainer;

        /// <summary>
        /// Owin startup constructor.
        /// </summary>
        public OwinStartup(UnityContainer unityContainer)
        {
            this.unityContainer = unityContainer;
        }

        /// <summary>
        /// Configures the middleware.
        /// </summary>
        public void Configuration(IAppBuilder appBuilder)
        {
            // Registered first, so it sees every request, including those later answered by
            // Swagger UI or Web API.
            appBuilder.Use<LoggerMiddleware>();
            SetUpSwagger(appBuilder);
            SetUpWebApi(appBuilder);
        }

        /// <summary>
        /// Sets up swagger.
        /// </summary>
        private static void SetUpSwagger(IAppBuilder appBuilder)
        {
            var settings = new SwaggerUiSettings();
            // Only controllers in this assembly appear in the generated documentation.
            appBuilder.UseSwaggerUi(typeof(OwinStartup).Assembly, settings);
        }

        /// <summary>
        /// Sets up Web API.
        /// </summary>
        private void SetUpWebApi(IAppBuilder appBuilder)
        {
            var httpConfiguration = new HttpConfiguration
            {
                DependencyResolver = new UnityDependencyResolver(unityContainer)
            };

            // Only attribute routes are mapped, so an action without a route attribute cannot be
            // reached.
            httpConfiguration.MapHttpAttributeRoutes();
            appBuilder.UseWebApi(httpConfiguration);
        }
    }
}
