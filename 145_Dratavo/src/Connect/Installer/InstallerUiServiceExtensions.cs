/*
 * Registers the installer UI's clone-configuration validation, firewall, service installer and
 * watchdog services as singletons, so each resolves to one shared instance, and returns the same
 * collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;


namespace Dratavo.Connect.Installer;
internal static class InstallerUiServiceExtensions
{
    internal static IServiceCollection ConfigureInstallerUiDependencies(this IServiceCollection services)
    {
        services.AddSingleton<CloneConfigurationValidation>();
        // Resolve this by BaseFirewallService, because the Windows implementation is registered
        // only under that base type.
        services.AddSingleton<BaseFirewallService, WindowsFirewallService>();
        services.AddSingleton<IServiceInstaller, WindowsServiceInstaller>();
        services.AddSingleton<IWatchdogService, WatchdogWindowsService>();
        return services;
    }
}
