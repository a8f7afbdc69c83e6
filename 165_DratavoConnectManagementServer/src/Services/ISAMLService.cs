/*
 * Contract for storing and switching SAML identity provider settings, which are kept as
 * SAMLSettingsView records addressed by integer id. New settings are registered as disabled and
 * are then turned on with EnableSamlSettingsAsync. DisableCurrentSamlSettingsAsync takes no id.
 * Listeners learn of changes through OnSamlIdentityProviderUpdated, which carries the settings id
 * and whether those settings are enabled.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.Services;

public interface ISAMLService
{
    Task<bool> IsSamlEnabledAsync(ApplicationDbContext context);

    event EventHandler<(int samlSettingsId, bool isEnabled)> OnSamlIdentityProviderUpdated;

    Task<SAMLSettingsView> GetSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId);

    /// <summary>
    /// Paging defaults to skip 0 and take 100 in ascending order, and sortProperty may be null.
    /// </summary>
    Task<PaginatedItems<SAMLSettingsView>> GetAllSamlSettingsAsync(ApplicationDbContext context, string? sortProperty = null, bool sortAsc = true, int skip = 0, int take = 100);

    Task<SAMLSettingsView> GetEnabledSamlSettingsAsync(ApplicationDbContext context, bool includeGraphClientSecret = false);

    Task RegisterAndSaveSettingsAsDisabledAsync(ApplicationDbContext context, SAMLSettingsView samlSettingsView);

    Task InitializeAsync();

    Task EnableSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId);

    Task DisableCurrentSamlSettingsAsync(ApplicationDbContext context);

    Task UpdateSamlSettingsAsync(ApplicationDbContext databaseContext, int samlSettingsId, SAMLSettingsView samlSettingsView);

    Task DeleteSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId);

    List<string> ParseGroupsFromMemberOfClaim(string claim);

    SAMLSettingsView PopulateSamlSettingsFromMetadata(SAMLSettingsView samlSettingsView, bool fromUrl);


    Task<SAMLHealthState> TestSamlSettingsAsync(ApplicationDbContext dbContext, int? samlSettingsId = null);
}
