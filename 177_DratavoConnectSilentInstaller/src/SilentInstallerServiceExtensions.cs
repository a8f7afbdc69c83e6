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
        services.AddSingleton<IUserInteractorClient>(x => new UserInteractor((_, _) => UserInteractionResult.Confirmed)); //No user interaction on Silent

        // All these services are registered as singletons, so one instance is shared for the whole
        // run.
        services.AddSingleton<BaseFirewallService, WindowsFirewallService>();
        services.AddSingleton<IServiceInstaller, WindowsServiceInstaller>();
        services.AddSingleton<IWatchdogService, WatchdogWindowsService>();
        services.AddSingleton<ICurrentIdentityService, CurrentWindowsIdentityService>();

        return services;
    }
}
