/*
 * Registers the admin utility's services and view models in a dependency injection container.
 * ConfigureAdminUtilityDependencies binds watchdog settings from configuration, falling back to
 * defaults, then adds shared singletons, Linux implementations of the service, watchdog, identity
 * and firewall abstractions, and a transient certificate helper. It calls ConfigureViewModels,
 * which registers the view models and a delegate that resolves page view models by type. Each
 * method returns the same collection so calls can be chained.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;
using Dratavo.Connect.AdminUtility.Features.PerformanceProfileConfigs;
using Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs;
using Dratavo.Connect.AdminUtility.Features.SimConfigs;
using Dratavo.Connect.AdminUtility.Features.SystemClone;
using Dratavo.Connect.AdminUtility.Features.SystemConfigs;
using Dratavo.Connect.AdminUtility.Features.Watchdog;
using Dratavo.Connect.AdminUtility.Interim;
using Dratavo.Connect.AdminUtility.UserControls;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using System;

namespace Dratavo.Connect.AdminUtility;

public static class AdminUtilityServiceExtensions
{
    /// <summary>
    /// Extension block: the members below act as instance methods on IServiceCollection, with
    /// services as the receiver.
    /// </summary>
    extension(IServiceCollection services)
    {
        public IServiceCollection ConfigureAdminUtilityDependencies(IConfigurationRoot configurationRoot)
        {
            // A null configurationRoot makes the whole chain null. A missing or empty section
            // binds to null, so either way the defaults below are used.
            var configurationSection = configurationRoot?.GetSection("AppSettings").GetSection("WatchdogSettings");
            var watchdogSettings = configurationSection?.Get<WatchdogSettings>();
            if (watchdogSettings is null)
            {
                watchdogSettings = new WatchdogSettings();
            }

            // The watchdog settings and TimeProvider.System are registered as ready-made
            // instances. The lambda delays building InstallerActionFactory, and so the version
            // lookup, until it is first resolved.
            services
                .AddSingleton(watchdogSettings)
                .AddSingleton(TimeProvider.System)
                .AddSingleton<DialogService>()
                .AddSingleton(_ => new InstallerActionFactory(VersionHelper.GetExistingVersion(null)))
                .AddSingleton<IConnectionStringService, ConnectionStringService>()
                .AddSingleton<InstallerConfigsProvider>()
                .AddSingleton<UtilityService>()
                .AddSingleton<CloneService>()
                .AddSingleton<CloneConfigurationValidation>()
                .ConfigureViewModels();

            // Only Linux implementations are registered for these abstractions, so consumers
            // asking for the interface or base type get the Linux variant.
            services
                .AddSingleton<IServiceInstaller, LinuxServiceInstaller>()
                .AddSingleton<IWatchdogService, WatchdogLinuxService>()
                .AddSingleton<ICurrentIdentityService, CurrentLinuxUserIdentityService>()
                .AddSingleton<BaseFirewallService, LinuxFirewallService>();

            // Transient, so each resolution builds a new helper with these fixed names, two years
            // for numYearsValid and ten for numYearsRootValid.
            services.AddTransient(_ => new CertificateHelper(
                    "Dratavo Connect Infrastructure",
                    "DratavoConnectRoot",
                    numYearsValid: 2,
                    numYearsRootValid: 10));
            
            return services;
        }

        // IBottomPanelState is forwarded to the MainWindowViewModel singleton, so both names share
        // one instance. Page and section view models are singletons and keep their state across
        // navigation. Input and connection view models are transient and are fresh per resolution.
        private IServiceCollection ConfigureViewModels()
            => services
                .AddSingleton<MainWindowViewModel>()
                .AddSingleton<IBottomPanelState>(sp => sp.GetService<MainWindowViewModel>())
                // ViewModels
                .AddSingleton<WatchdogPageViewModel>()
                .AddSingleton<DatabaseConfigsPageViewModel>()
                .AddSingleton<ProtocolAdapterConfigsPageViewModel>()
                .AddSingleton<SystemConfigsPageViewModel>()
                .AddSingleton<ConnectToDbPageViewModel>()
                .AddSingleton<MsConfigSectionViewModel>()
                .AddSingleton<FsConfigSectionViewModel>()
                .AddSingleton<InjectAdminUserInputViewModel>()
                .AddSingleton<InjectApiClientInputViewModel>()
                .AddSingleton<PaConfigSectionViewModel>()
                .AddSingleton<SystemClonePageViewModel>()
                .AddSingleton<CreateNewBackupViewModel>()
                .AddSingleton<AddToBackupViewModel>()
                .AddSingleton<RestoreBackupViewModel>()
                .AddSingleton<RestoreOptionInputViewModel>()
                .AddSingleton<InterimPageViewModel>()
                .AddSingleton<SimConfigsPageViewModel>()
                .AddSingleton<GenThermalSimConfigSectionViewModel>()
                .AddSingleton<MqttSimConfigSectionViewModel>()
                .AddSingleton<PerformanceProfilePageViewModel>()
                .AddSingleton<PerformanceProfileSectionViewModel>()
                .AddTransient<DatabaseConnectionViewModel>()
                .AddTransient<CloneStepsViewModel>()
                .AddTransient<MsConfigInputViewModel>()
                .AddTransient<FsConfigInputViewModel>()
                .AddTransient<PaConfigInputViewModel>()
                .AddTransient<GenThermalSimConfigInputViewModel>()
                .AddTransient<MqttSimConfigInputViewModel>()
                .AddSingleton<Func<Type, PageViewModelBase>>(serviceProvider => type =>
                {
                    // Guards the page factory: a request for a type not derived from
                    // PageViewModelBase, such as typeof(string), throws instead of resolving an
                    // arbitrary service.
                    if (!type.IsAssignableTo(typeof(PageViewModelBase)))
                        throw new InvalidOperationException("Unknown view of type " + type.FullName);

                    // GetRequiredService throws if the type was never registered. For the
                    // singleton pages above, repeated calls return the same instance.
                    return (PageViewModelBase)serviceProvider.GetRequiredService(type);
                });

    }
}
