using System;
using System.Linq;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Filters;
using System.Web.Http.Tracing;
using Dratavo.CloudLink.Common.Config;
using Microsoft.Owin;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Owin;
using Dratavo.CloudLink.Services.Api.OAuth;
using Dratavo.CloudLink.Services.Api.Pipeline;
using Dratavo.CloudLink.Services.Api.Utils;
using Dratavo.Diagnostics;

namespace Dratavo.CloudLink.Services.Api
{
    /// <summary>
    /// Hosts CloudLink API REST service
    /// </summary>
    public sealed class CloudLinkApiServiceHost : IDisposable
    {
        /// <summary>
        /// Path of the OAuth token endpoint
        /// </summary>
        private const string TokenPath = "/token";

        /// <summary>
        /// Represents the process of hosting a web application, out-of-process from the executable.
        /// </summary>
        private IDisposable _hostedService;

        /// <summary>
        /// DI container which is to be utilised while configuring API portions
        /// </summary>
        private readonly IDependencyResolver _dependencyResolver;

        /// <summary>
        /// Constructor    
        /// </summary>
        /// <param name="dependencyResolver">DI container instance</param>
        public CloudLinkApiServiceHost(IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
        }

        /// <summary>
        /// Method to start the API service as a listener
        /// </summary>
        public void Start()
        {
            var appConfigReader = _dependencyResolver.GetService<IAppConfigReader>();
            // The "+" host binds every host name on the port, and the port and root path come from
            // app config at start time. Starting twice without Stop replaces the handle and leaves
            // the first listener running.
            _hostedService = WebApp.Start(new StartOptions(string.Format("https://+:{0}/{1}", appConfigReader.GetApiPort(), appConfigReader.GetApiRoot())), ConfigureHost);
        }

        /// <summary>
        /// Method to stop the API service by releasing all resources
        /// </summary>
        public void Stop()
        {
            // Stop can be called more than once, including before Start, and Dispose depends on
            // that.
            if (_hostedService == null)
            {
                return;
            }

            _hostedService.Dispose();
            // Clearing the handle keeps a second Stop or Dispose from disposing it again.
            _hostedService = null;
        }

        /// <summary>
        /// Method to dispose the instance of CloudLink API service Host
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Method to configure the API Host and with supported and required resources / content wherever necessary 
        /// </summary>
        /// <param name="appBuilder">application builder</param>
        private void ConfigureHost(IAppBuilder appBuilder)
        {
            // The tracer is looked up by the concrete ProgramTrace type and then cast to the
            // interface, so a registration made only under IProgramTrace is not found here.
            IProgramTrace programTrace = (IProgramTrace)_dependencyResolver.BeginScope().GetService(typeof(TracerProgramTrace));

            var httpConfiguration = new HttpConfiguration
            {
                DependencyResolver = _dependencyResolver,
                IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.LocalOnly
            };

            // Auth middleware is registered before UseWebApi further down, because OWIN runs
            // middleware in the order added and tokens must be read before controllers run.
            ConfigureAuth(httpConfiguration, appBuilder);

            // Removing every formatter makes JSON the only format in and out. Requests in any
            // other format cannot be read.
            httpConfiguration.Formatters.Clear();
            httpConfiguration.Formatters.Add(new JsonMediaTypeFormatter());
            httpConfiguration.Formatters.JsonFormatter.SerializerSettings.Formatting = Formatting.Indented;
            // Enums are written by name rather than by number.
            httpConfiguration.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter());

            // Only the bearer identity is accepted for API calls, not identities set by other host
            // authentication.
            httpConfiguration.Filters.Add(new HostAuthenticationFilter("Bearer"));
            httpConfiguration.Filters.Add(new ContractValidationFilter());

            // The trace writer and exception handler are replaced, while the logger is added so it
            // runs next to any existing loggers.
            httpConfiguration.Services.Replace(typeof(ITraceWriter), new OwinExceptionTracer(programTrace));
            httpConfiguration.Services.Replace(typeof(IExceptionHandler), new GlobalExceptionHandler());
            httpConfiguration.Services.Add(typeof(IExceptionLogger), new GlobalExceptionLogger(programTrace));

            httpConfiguration.MapHttpAttributeRoutes();
            // Builds the route table now, so attribute-route errors show up at start rather than
            // on the first request.
            httpConfiguration.EnsureInitialized();

            appBuilder.UseWebApi(httpConfiguration);
            appBuilder.SetLoggerFactory(new OwinLoggerFactory(_dependencyResolver));
        }

        /// <summary>
        /// Method to configure the authentication mechanisms to be supported by the API
        /// </summary>
        /// <param name="httpConfiguration">API configuration settings</param>
        /// <param name="app">application builder</param>
        private static void ConfigureAuth(HttpConfiguration httpConfiguration, IAppBuilder app)
        {
            IDependencyScope dependencyScope = httpConfiguration.DependencyResolver.BeginScope();

            var accessTokenProvider = dependencyScope.GetService<AccessTokenProvider>();
            var applicationOauthProvider = dependencyScope.GetService<ApplicationOAuthProvider>();

            app.UseOAuthBearerAuthentication(new Microsoft.Owin.Security.OAuth.OAuthBearerAuthenticationOptions
            {
                AccessTokenProvider = accessTokenProvider
            });

            app.UseOAuthAuthorizationServer(new Microsoft.Owin.Security.OAuth.OAuthAuthorizationServerOptions
            {
                AccessTokenProvider = accessTokenProvider,
                TokenEndpointPath = new PathString(TokenPath),
                Provider = applicationOauthProvider
            });
        }
    }
}
