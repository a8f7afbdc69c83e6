/*
 * Declares how SAML sign-in settings are managed through an ApplicationDbContext: reading, paging,
 * registering, enabling, disabling, updating, deleting and testing settings records. It also
 * declares helpers that parse group claims and fill a settings view from metadata, plus an event
 * that reports changes to the identity provider.
 */
using Microsoft.Extensions.Primitives;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities.Roles;
using Dratavo.IoT.ManagementServer.Services.Ldap;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Service to manage SAML signin.
/// </summary>
public interface ISAMLService
{
    public Task<bool> IsSamlEnabledAsync(ApplicationDbContext context);

    public Task<SAMLSettingsView?> GetSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId);

    /// <summary>
    /// With only the context given, the defaults ask for ascending order with no sort property,
    /// starting at item 0 and taking up to 100 settings.
    /// </summary>
    public Task<PaginatedItems<SAMLSettingsView>> GetAllSamlSettingsAsync(ApplicationDbContext context, string? sortProperty = null, bool sortAsc = true, int skip = 0, int take = 100);

    /// <summary>
    /// includeGraphClientSecret defaults to false, so a caller must opt in to ask for the client
    /// secret in the returned view.
    /// </summary>
    public Task<SAMLSettingsView?> GetEnabledSamlSettingsAsync(ApplicationDbContext context, bool includeGraphClientSecret = false);

    public Task RegisterAndSaveSettingsAsDisabledAsync(ApplicationDbContext context, SAMLSettingsView samlSettingsView);

    /// <summary>
    /// Initializes the SAML service.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Enables the SAML SSO.
    /// </summary>
    Task EnableSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId);

    /// <summary>
    /// Disables the SAML SSO.
    /// </summary>
    Task DisableCurrentSamlSettingsAsync(ApplicationDbContext context);

    /// <summary>
    /// Updates the saml Settings
    /// </summary>
    Task UpdateSamlSettingsAsync(ApplicationDbContext databaseContext, int samlSettingsId, SAMLSettingsView samlSettingsView);

    Task DeleteSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId);

    /// <summary>
    /// Handlers receive the affected settings id and a flag that says whether the settings
    /// themselves changed.
    /// </summary>
    public event EventHandler<(int samlSettingsId, bool samlSettingsChanged)>? OnSamlIdentityProviderUpdated;

    public List<string> ParseGroupsFromMemberOfClaim(string claim);

    public SAMLSettingsView PopulateSamlSettingsFromMetadata(SAMLSettingsView samlSettingsView, bool fromUrl);

    public Task<SAMLHealthState> TestSamlSettingsAsync(ApplicationDbContext dbContext, int? samlSettingsId = null);
}
