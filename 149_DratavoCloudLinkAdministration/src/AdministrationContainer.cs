/*
 * Builds the Unity container that wires up the administration tool. Most services, including the
 * configuration supplier, tracer supplier, file manager and config manager, use
 * ContainerControlledLifetimeManager, so each has one instance per container. The app config is
 * loaded on first resolve from the path the configuration supplier reports. IAppConfigReader
 * resolves to that same instance, so reads and writes share one in-memory configuration. The
 * facade and the three section handlers have no lifetime manager, so each resolve creates a new
 * one, and each new one receives the shared singletons.
 */
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Trace;

namespace Dratavo.CloudLink.Administration
{
    public static class AdministrationContainer
    {
        public static IUnityContainer Create()
        {
            return new UnityContainer()
                .RegisterType<IAdministrationEnvironment, AdministrationEnvironment>(new ContainerControlledLifetimeManager())
                .RegisterType<IConfigurationSupplier, ConfigurationSupplier>(new ContainerControlledLifetimeManager())
                .RegisterType<ITimeSupplier, TimeSupplier>(new ContainerControlledLifetimeManager())
                .RegisterType<IFileManager, Common.FileManager>(new ContainerControlledLifetimeManager())
                .RegisterType<IAppTracerSupplier, AdministrationTraceSupplier>(new ContainerControlledLifetimeManager())
                .RegisterType<Common.Config.IEncryptSectionHandler, Common.Config.EncryptSectionHandler>(new ContainerControlledLifetimeManager())
                .RegisterType<IClientConfigurationFactory, ClientConfigurationFactory>(new ContainerControlledLifetimeManager())
                .RegisterType<Common.Config.IAppConfig>(new ContainerControlledLifetimeManager(), new InjectionFactory(f => (Common.Config.IAppConfig)Common.Config.AppConfigFactory.FromFile(f.Resolve<IConfigurationSupplier>().GetCloudLinkConfigFilePath())))
                .RegisterType<Common.Config.IAppConfigReader>(new ContainerControlledLifetimeManager(), new InjectionFactory(f => f.Resolve<Common.Config.IAppConfig>()))
                .RegisterType<IAdministrationFacade, AdministrationFacade>()
                .RegisterType<ClientSectionHandler>()
                .RegisterType<ConfigFileHandler>()
                .RegisterType<ApiSectionHandler>()
                .RegisterType<IConfigManager, ConfigManager>(new ContainerControlledLifetimeManager());
        }
    }
}
