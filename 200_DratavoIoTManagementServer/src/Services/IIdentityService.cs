using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Provides methods for Identity.
/// </summary>
public interface IIdentityService : IAsyncDisposable
{

    /// <summary>
    /// Get the Identity server settings from DB and return an IdentitySettingsView.
    /// </summary>
    Task<IdentitySettingsView> GetSettingsAsync(ApplicationDbContext context);
    
    /// <summary>
    /// Check if the Identity or SAML settings is enabled.
    /// </summary>
    Task<bool> IsIdentityOrSamlEnabled(ApplicationDbContext context);

    /// <summary>
    /// The server will do meta data exchanges with identity server and register itself. After this operation was success,
    /// settings will be persisted in the DB.
    /// </summary>
    Task RegisterAndSaveSettingsAsync(ApplicationDbContext context, IdentitySettingsView identitySettingsView);

    /// <summary>
    /// Activate the certificate in database as current certificate. The server will reload the certificate from DB.
    /// </summary>
    Task ActivateCurrentSettingAsync(ApplicationDbContext context);

    /// <summary>
    /// When user set the sales force ID extension, ie. this server has been assigned to a customer, the server will inform
    /// the Identity server of the assigned salesForceAssetId.
    /// </summary>
    Task SetSalesForceAssetIdExtensionAsync(ApplicationDbContext context, string salesForceId);

    /// <summary>
    /// Mark the certificate in database as inactive and reload the in memory cached certificates.
    /// </summary>
    Task DeactivateCurrentSettingAsync(ApplicationDbContext context);

    /// <summary>
    /// Initializes the service; bossMode is passed in by the caller and is the only input, so no
    /// database context is given here.
    /// </summary>
    Task InitializeAsync(bool bossMode);

    /// <summary>
    /// Check the health status of the Identity server.
    /// </summary>
    /// <param name="context"></param>
    Task CheckHealthStatus(ApplicationDbContext context);

    /// <summary>
    /// Save the identity server metadata in DB.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="identitySettings"></param>
    Task SaveIdentityServerMetadata(ApplicationDbContext context, IdentitySettings identitySettings);

    /// <summary>
    /// Refresh ManagementServer signing certificate from identity for certificate with expiry date under 2 months.
    /// </summary>
    /// <returns></returns>
    Task RefreshIdentityCertificateAsync();
}
