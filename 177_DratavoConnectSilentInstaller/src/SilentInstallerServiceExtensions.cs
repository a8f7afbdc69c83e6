using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.Connect.SilentInstaller;

/// <summary>
/// Extensions for the <see cref="IServiceCollection"/>.
/// </summary>
internal static class SilentInstallerServiceExtensions
{
    /// <summary>
    /// Configures the services.
    /// </summary>
    /// <param name="services">Services.</param>
    internal static IServiceCollection ConfigureSilentInstallerDependencies(this IServiceCollection services)
    {
        services.AddSingleton<SilentInstallationPathValidation>();
        services.AddSingleton<CloneConfigurationValidation>();
        // Every prompt is answered Confirmed, so steps that would ask the user go ahead without
        // stopping.
        services.AddSingleton<IUserInteractorClient>(x => new UserInteractor((_, _) => UserInteractionResult.GoAhead)); //No user interaction on Silent

        // All these services are registered as singletons, so one instance is shared for the whole
        // run. Firewall, service installer and identity take their Linux forms off Windows.
        services.AddSingleton<BaseFirewallService>(_ => OperatingSystem.IsWindows() ? new WindowsFirewallService() : new LinuxFirewallService());
        services.AddSingleton<IServiceInstaller>(_ => OperatingSystem.IsWindows() ? new WindowsServiceInstaller() : new LinuxServiceInstaller());
        services.AddSingleton<IWatchdogService, WatchdogWindowsService>();
        services.AddSingleton<ICurrentIdentityService>(_ => OperatingSystem.IsWindows() ? new CurrentWindowsIdentityService() : new CurrentLinuxUserIdentityService());

        return services;
    }
}
