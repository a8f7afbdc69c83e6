namespace Dratavo.CloudLink.Agent
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.ServiceModel.Dispatcher;
    using CommonServiceLocator;
    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;
    using Dratavo.CloudLink.Common;
    using Dratavo.CloudLink.Common.Config;
    using Dratavo.CloudLink.Services;
    using Dratavo.CloudLink.Services.Api.Services;
    using Dratavo.Diagnostics;
    using Dratavo.DirectoryServices;
    using Dratavo.SecurityTokens;
    using log4net;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;
    using Unity;
    using Unity.Lifetime;

    /// <summary>
    /// Registers the agent's services in the Unity container and makes it the service locator the hosted services
    /// (157) resolve through.
    /// </summary>
    public static class InversionOfControlContainer
    {
        public static void Setup()
        {
            var container = UnityContainerManager.UnityContainer;

            // Trace goes to log4net, configured by log4net.config beside the program.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            container.RegisterInstance<ITracer>(new Log4NetTracer());
            container.RegisterType<IProgramTrace, TracerProgramTrace>(new ContainerControlledLifetimeManager());

            container.RegisterType<IAppConfigReader, ConfigurationManagerReader>();
            container.RegisterType<ITimeSupplier, TimeSupplier>();
            container.RegisterInstance<IServiceConfigurationSection>((IServiceConfigurationSection)ConfigurationManager.GetSection("agent.host"));
            container.RegisterType<IHostAccessValidator, HostAccessValidator>();
            container.RegisterType<IErrorHandler, ErrorHandler>();
            container.RegisterType<ISecurityTokenServiceClientFactory, SecurityTokenServiceClientFactory>();

            container.RegisterInstance<Microsoft.Extensions.Logging.ILogger>(NullLogger.Instance);
            container.RegisterInstance<ILdapTimeoutSettings>(new AppSettingsLdapTimeoutSettings());
            container.RegisterType<IDirectoryService, LdapService>(new ContainerControlledLifetimeManager());
            container.RegisterInternalServices();

            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
        }

        private sealed class Log4NetTracer : ITracer
        {
            private static readonly ILog Log = LogManager.GetLogger("CloudLink");

            public void Write(TraceLevel traceLevel, string text)
            {
                switch (traceLevel)
                {
                    case TraceLevel.Error: Log.Error(text); break;
                    case TraceLevel.Warning: Log.Warn(text); break;
                    case TraceLevel.Info: Log.Info(text); break;
                    default: Log.Debug(text); break;
                }
            }
        }

        /// <summary>
        /// LDAP timeouts from appSettings (LdapOperationTimeoutInSeconds, UserGroupSidsCacheTimeoutInMinutes,
        /// CacheExpiryTimeInHrs); unset values take the defaults.
        /// </summary>
        private sealed class AppSettingsLdapTimeoutSettings : ILdapTimeoutSettings
        {
            public TimeSpan OperationTimeout => TimeSpan.FromSeconds(Read("LdapOperationTimeoutInSeconds", 30));

            public TimeSpan UserGroupSidsCacheTimeout => TimeSpan.FromMinutes(Read("UserGroupSidsCacheTimeoutInMinutes", 10));

            public TimeSpan CacheExpiryTimeInHrs => TimeSpan.FromHours(Read("CacheExpiryTimeInHrs", 12));

            private static double Read(string key, double defaultValue)
            {
                return double.TryParse(ConfigurationManager.AppSettings[key], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
            }
        }

        private sealed class UnityServiceLocator : ServiceLocatorImplBase
        {
            private readonly IUnityContainer _container;

            public UnityServiceLocator(IUnityContainer container)
            {
                _container = container;
            }

            protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
        }
    }
}
