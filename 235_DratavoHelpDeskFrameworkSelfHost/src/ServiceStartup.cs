namespace Dratavo.HelpDesk.Framework.SelfHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Web.Http;
    using System.Web.Http.Dispatcher;
    using System.Web.Http.ExceptionHandling;
    using System.Web.Http.Filters;
    using global::Unity;
    using global::Unity.Injection;
    using global::Unity.Lifetime;
    using log4net;
    using Microsoft.Owin.Hosting;
    using Microsoft.Owin.Logging;
    using Microsoft.Owin.Security.OAuth;
    using Owin;
    using Dratavo.HelpDesk.Framework.Client.Providers;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Core.Configuration;
    using Dratavo.HelpDesk.Framework.Messaging;
    using Dratavo.HelpDesk.Framework.Messaging.Configuration;
    using Dratavo.HelpDesk.Framework.Security.Clients;
    using Dratavo.HelpDesk.Framework.Security.Formats;
    using Dratavo.HelpDesk.Framework.Security.Models;
    using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
    using Dratavo.HelpDesk.Framework.SelfHost.Logging;
    using Dratavo.HelpDesk.Framework.SelfHost.Unity;

    /// <summary>
    /// Base of every service module: the host creates it from the "services" entry named
    /// <see cref="ConfigSectionName"/>, and <see cref="StartService"/> serves the module's Web API controllers at the
    /// entry's base URI, behind bearer-token authentication with the OAuth audiences.
    /// </summary>
    public abstract class ServiceStartup : IServiceHost
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceStartup));

        private readonly object _sync = new object();

        private readonly OAuthBearerAuthenticationOptions _bearerOptions = new OAuthBearerAuthenticationOptions();

        private IDisposable _webApp;

        /// <summary>
        /// Name of the service and of its entry in the "services" section.
        /// </summary>
        public abstract string ConfigSectionName { get; }

        /// <summary>
        /// Connection strings the service needs; the host reports missing ones at start.
        /// </summary>
        public virtual IEnumerable<string> ConnectionStringNames => Enumerable.Empty<string>();

        /// <summary>
        /// Whether Web API resolves controllers and services from the service's container.
        /// </summary>
        public virtual bool UseDependencyResolver => false;

        public virtual bool HasPublicApi => true;

        /// <summary>
        /// The client interfaces of other services the service calls.
        /// </summary>
        public virtual IEnumerable<Type> RestApiTypes => Enumerable.Empty<Type>();

        public string Name => ConfigSectionName;

        public ServiceStatus Status { get; private set; }

        public string ServiceUri => Config?.BaseUri;

        public bool SupportsServiceManagement => Config == null || Config.SupportsServiceManagement;

        /// <summary>
        /// The service's container, a child of the host's; null while stopped.
        /// </summary>
        protected IUnityContainer Container { get; private set; }

        protected ServiceConfigSection Config { get; private set; }

        public void StartService(IUnityContainer parentContainer)
        {
            if (parentContainer == null)
            {
                throw new ArgumentNullException(nameof(parentContainer));
            }

            lock (_sync)
            {
                if (Status == ServiceStatus.Started)
                {
                    return;
                }

                Log.TraceBegin();
                var configurationManager = parentContainer.Resolve<IConfigurationManager>();
                Config = configurationManager.GetSection<ServiceConfigCollection>("services").GetConfig(ConfigSectionName);
                if (Config == null || string.IsNullOrEmpty(Config.BaseUri))
                {
                    throw new InvalidOperationException("The services section has no baseUri for service " + ConfigSectionName);
                }

                foreach (var connectionStringName in ConnectionStringNames)
                {
                    // Throws for a missing connection string, before anything is started.
                    configurationManager.GetConnectionString(connectionStringName);
                }

                Container = parentContainer.CreateChildContainer();
                try
                {
                    RegisterTypes(Container);
                    LoadAudiences(Container.Resolve<OAuthConfigSection>());
                    ConfigureMessaging();
                    _webApp = WebApp.Start(Config.BaseUri, Configuration);
                }
                catch
                {
                    Container.Dispose();
                    Container = null;
                    throw;
                }

                Status = ServiceStatus.Started;
                Log.InfoFormat("Service {0} started at {1}", Name, ServiceUri);
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Override this to configure service-specific startup; it runs after the service has started.
        /// </summary>
        public virtual void PostStartup()
        {
        }

        public void StopService()
        {
            lock (_sync)
            {
                if (Status == ServiceStatus.Stopped)
                {
                    return;
                }

                _webApp.Dispose();
                _webApp = null;
                Container.Dispose();
                Container = null;
                Status = ServiceStatus.Stopped;
                Log.InfoFormat("Service {0} stopped", Name);
            }
        }

        /// <summary>
        /// Registers the framework's types; services add their own after calling this.
        /// </summary>
        protected virtual void RegisterTypes(IUnityContainer container)
        {
            container.RegisterInstance<IServiceHost>(this);
            container.RegisterType<OAuthConfigSection>(new InjectionFactory(c => c.Resolve<IConfigurationManager>().GetSection<OAuthConfigSection>("oAuthConfig")));
            container.RegisterType<ITokenGenerator>(new InjectionFactory(c => new TokenGenerator(c.Resolve<OAuthConfigSection>().ValraNixClient, c.Resolve<OAuthConfigSection>().ValraNixProvider.TemporaryTokenExpireTimeInSeconds)));

            // The service's messages are signed for the HelpDesk client; recipients come from the "messaging" section.
            container.RegisterType<RestMessenger>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => new RestMessenger(
                    c.Resolve<OAuthConfigSection>().ValraNixClient,
                    c.Resolve<IConfigurationManager>().GetSection<MessagingConfigSection>("messaging"),
                    null)));
        }

        /// <summary>
        /// Subscribes the service to messages; runs once the service's types are registered.
        /// </summary>
        protected virtual void ConfigureMessaging()
        {
        }

        /// <summary>
        /// Sets the audiences whose tokens the service accepts: the HelpDesk client of the OAuth configuration and,
        /// where the service can list them, the registered API clients.
        /// </summary>
        protected void LoadAudiences(OAuthConfigSection authConfig)
        {
            if (authConfig == null)
            {
                throw new ArgumentNullException(nameof(authConfig));
            }

            var audiences = new List<JwtAudience> { authConfig.ValraNixClient };
            if (Container.IsRegistered<IReadOnlyApiClientProvider>())
            {
                try
                {
                    audiences.AddRange(Container.Resolve<IReadOnlyApiClientProvider>().GetAllAsync().Result
                        .Select(client => new JwtAudience { ClientId = client.ClientId, Base64Secret = client.ClientSecret }));
                }
                catch (Exception exception)
                {
                    Log.Error("The API clients could not be read; only the configured audience is accepted.", exception);
                }
            }

            _bearerOptions.AccessTokenFormat = new CustomJwtFormat(audiences);
        }

        /// <summary>
        /// Adds the authentication middleware, then <see cref="ConfigurePostAuthenticationMiddleware"/>.
        /// </summary>
        protected virtual void ConfigureMiddleware(IAppBuilder appBuilder)
        {
            appBuilder.UseOAuthBearerAuthentication(_bearerOptions);
            ConfigurePostAuthenticationMiddleware(appBuilder);
        }

        /// <summary>
        /// Middleware that sees the authenticated user, ahead of Web API.
        /// </summary>
        protected virtual void ConfigurePostAuthenticationMiddleware(IAppBuilder appBuilder)
        {
        }

        protected virtual void ConfigureFormatters(HttpConfiguration config)
        {
        }

        /// <summary>
        /// Override this to document the service's API with Swagger.
        /// </summary>
        protected virtual void ConfigureSwagger(HttpConfiguration config, IUnityContainer unityContainer)
        {
        }

        /// <summary>
        /// The XML documentation file built beside the service's assembly.
        /// </summary>
        protected string GetXmlCommentsPath()
        {
            return System.IO.Path.ChangeExtension(GetType().Assembly.Location, ".xml");
        }

        /// <summary>
        /// Runs after Web API has been added to the pipeline.
        /// </summary>
        protected virtual void PostConfiguration(IAppBuilder appBuilder)
        {
        }

        private void Configuration(IAppBuilder appBuilder)
        {
            appBuilder.SetLoggerFactory(new OwinLoggerFactory());
            ConfigureMiddleware(appBuilder);

            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();

            // Only this service's controllers, and the framework's message receiver, are served at its base URI.
            config.Services.Replace(typeof(IAssembliesResolver), new AssemblyResolver(new List<Assembly> { GetType().Assembly, typeof(ServiceStartup).Assembly }));
            config.Services.Add(typeof(IExceptionLogger), new GlobalExceptionLogger());
            config.Services.Replace(typeof(IExceptionHandler), new GlobalExceptionHandler());
            config.Services.Clear(typeof(IFilterProvider));
            config.Services.Add(typeof(IFilterProvider), new UnityFilterProvider(Container));
            if (UseDependencyResolver)
            {
                config.DependencyResolver = new UnityDependencyResolver(Container);
            }

            ConfigureFormatters(config);
            ConfigureSwagger(config, Container);
            config.EnsureInitialized();
            appBuilder.UseWebApi(config);
            PostConfiguration(appBuilder);
        }
    }
}
