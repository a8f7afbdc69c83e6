/*
 * Configures the OWIN pipeline that WebApp.Start<Startup> builds: Web API with attribute routes
 * and camelCase JSON that leaves out null properties, placed behind a logging middleware.
 * UnityResolver adapts a Unity container to Web API's dependency resolver and gives each scope its
 * own child container.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Dependencies;
using Unity;
using Unity.Lifetime;

using Owin;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dratavo.IoT.Simulators.Hue
{
    public class Startup
    {
        /// <summary>
        /// OWIN hosting calls this method by its conventional name when the host starts.
        /// </summary>
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();

            JsonSerializerSettings jsonSerializerSetting = config.Formatters.JsonFormatter.SerializerSettings;

            jsonSerializerSetting.ContractResolver = new CamelCasePropertyNamesContractResolver();
            jsonSerializerSetting.NullValueHandling = NullValueHandling.Ignore;

            config.MapHttpAttributeRoutes();

            // Registered before UseWebApi, so the logger sits ahead of Web API in the pipeline for
            // every request.
            app.Use<OwinMiddleware.LoggerMiddleware>();
            app.UseWebApi(config);

            // Completes the configuration after routes and formatters are set, so setup errors
            // such as bad routes surface at startup and not on the first request.
            config.EnsureInitialized();
        }

        private void RegisterUnityContainer(HttpConfiguration config)
        {
            var container = new UnityContainer();
            // HierarchicalLifetimeManager keeps one instance per container, so each child
            // container from BeginScope gets its own services, which are disposed along with that
            // child.
            container.RegisterType<Services.MessageService, Services.MessageService>(new HierarchicalLifetimeManager());
            container.RegisterType<Services.UserService, Services.UserService>(new HierarchicalLifetimeManager());
            container.RegisterType<Services.DeviceService, Services.DeviceService>(new HierarchicalLifetimeManager());

            config.DependencyResolver = new UnityResolver(container);
        }
    }

    public class UnityResolver : IDependencyResolver
    {
        private IUnityContainer container;

        public UnityResolver(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            this.container = container;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // Returning null on failure lets Web API fall back to creating the type itself.
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                var resolveAll = container.ResolveAll(serviceType);
                return resolveAll;
            }
            catch (ResolutionFailedException)
            {
                // An empty list, not null, stands for no registrations.
                return new List<object>();
            }
        }

        public IDependencyScope BeginScope()
        {
            // Web API calls BeginScope for each request. The child container sees the parent's
            // registrations but holds its own hierarchical instances.
            var child = container.CreateChildContainer();
            return new UnityResolver(child);
        }

        public void Dispose()
        {
            // For a request scope this disposes the child container and the instances it owns.
            container.Dispose();
        }
    }
}
