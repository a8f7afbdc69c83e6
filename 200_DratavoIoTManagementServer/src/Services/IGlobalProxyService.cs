using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// The proxy settings used across the server.
/// </summary>
public interface IGlobalProxyService
{
    /// <summary>
    /// Configuring global proxy
    /// </summary>
    /// <param name="globalProxyConfig">global proxy config from view model</param>
    void ConfigureGlobalProxy(GlobalProxyConfig globalProxyConfig);

    /// <summary>
    /// Getting global proxy config from settings
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    GlobalProxyConfig GetGlobalProxyConfig(ApplicationDbContext dbContext);

    /// <summary>
    /// Testing global proxy config includes UPR zone connectivity test
    /// </summary>
    Task TestGlobalProxyConfig(GlobalProxyConfig globalProxyConfig);

    /// <summary>
    /// Converts a GlobalProxyConfigView to a GlobalProxyConfig.
    /// </summary>
    /// <param name="globalProxyConfig">The global proxy config to update.</param>
    /// <param name="globalProxyConfigView">The view to convert.</param>
    /// <returns>The updated global proxy config.</returns>
    GlobalProxyConfig GlobalProxyConfigFromView(GlobalProxyConfig globalProxyConfig, GlobalProxyConfigView globalProxyConfigView);
}
