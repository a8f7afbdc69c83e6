/*
 * Declares identity settings handling: reading, registering and saving, activating, deactivating,
 * health checking, saving metadata and refreshing a certificate. Most calls run against a
 * caller-supplied ApplicationDbContext, and the service is IAsyncDisposable.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IIdentityService : IAsyncDisposable
{
    /// <summary>
    /// Returns null when there are no settings to return.
    /// </summary>
    Task<IdentitySettingsView?> GetSettingsAsync(ApplicationDbContext context);

    Task<bool> IsIdentityOrSamlEnabled(ApplicationDbContext context);

    Task RegisterAndSaveSettingsAsync(ApplicationDbContext context, IdentitySettingsView identitySettingsView);

    Task ActivateCurrentSettingAsync(ApplicationDbContext context);

    Task SetSalesForceAssetIdExtensionAsync(ApplicationDbContext context, string salesForceId);

    Task DeactivateCurrentSettingAsync(ApplicationDbContext context);

    /// <summary>
    /// Takes no context, only the bossMode flag.
    /// </summary>
    Task InitializeAsync(bool bossMode);

    Task CheckHealthStatus(ApplicationDbContext context);
    /// <summary>
    /// Takes the IdentitySettings entity, not the view type that the other methods use.
    /// </summary>
    Task SaveIdentityServerMetadata(ApplicationDbContext context, DataStructures.ManagementServerEntities.IdentitySettings identitySettings);

    /// <summary>
    /// Takes no arguments and no context.
    /// </summary>
    Task RefreshIdentityCertificateAsync();
}
