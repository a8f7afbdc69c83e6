/*
 * Configures the OWIN pipeline. JSON output uses camelCase property names and omits null values, a
 * logging middleware is added first, and attribute-routed Web API then handles requests.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Owin;
using Dratavo.IoT.Simulators.HomeComfort.OwinMiddleware;
using System.Web.Http;

namespace Dratavo.IoT.Simulators.HomeComfort
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();

            var jsonSettings = config.Formatters.JsonFormatter.SerializerSettings;
            jsonSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;

            // This is registered before UseWebApi, so it sees each request ahead of the Web API
            // handler.
            app.Use(typeof(LoggerMiddleware));

            // Only attribute routes are mapped, so a controller action is reachable only through
            // its Route attribute.
            config.MapHttpAttributeRoutes();
            app.UseWebApi(config);
        }
    }
}
