/*
 * Declares applying, reading, testing and building global proxy settings as GlobalProxyConfig
 * objects. Only GetGlobalProxyConfig takes a database context.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using ManagementServer.Database;
using DataStructures.Settings;

public interface IGlobalProxyService
{
    void ConfigureGlobalProxy(GlobalProxyConfig globalProxyConfig);

    /// <summary>
    /// Returns null when there is no config to return.
    /// </summary>
    GlobalProxyConfig? GetGlobalProxyConfig(ApplicationDbContext dbContext);

    Task TestGlobalProxyConfig(GlobalProxyConfig globalProxyConfig);

    /// <summary>
    /// Takes a nullable existing config next to the view, and may itself return null.
    /// </summary>
    GlobalProxyConfig? GlobalProxyConfigFromView(GlobalProxyConfig? globalProxyConfig,
        WebEntities.Settings.GlobalProxyConfigView globalProxyConfigView);
}
