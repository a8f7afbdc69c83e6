using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="IdentitySettings"/>.
/// </summary>
public interface IIdentityDatabaseService
{
    /// <summary>
    /// Gets active IDP settings (async).
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    /// <returns>Active IDP settings.</returns>
    public Task<IdentitySettings> GetActiveIDPSettingsAsync(ApplicationDbContext dbContext);

    /// <summary>
    /// Gets active IDP settings by type (async).
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    /// <param name="type">IDP source type.</param>
    /// <returns>Active IDP settings.</returns>
    public Task<IdentitySettings> GetActiveIDPSettingsByTypeAsync(ApplicationDbContext dbContext, IDPSource type);

    /// <summary>
    /// Gets <see cref="IdentitySettings"/> by id (async).
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    /// <param name="settingsIds">Settings ids.</param>
    /// <returns>Idp settings.</returns>
    public Task<IdentitySettings> GetSettingsByIdAsync(ApplicationDbContext dbContext, int settingsIds);

    /// <summary>
    /// Gets <see cref="IdentitySettings"/> by name and type (async).
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    /// <param name="name">Setting name.</param>
    /// <param name="type">IDP source type.</param>
    /// <returns>Identity settings.</returns>
    public Task<IdentitySettings> GetSettingsByNameAsync(ApplicationDbContext dbContext, string name, IDPSource type);

    /// <summary>
    /// Gets <see cref="IdentitySettings"/> by type (async).
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    /// <param name="type">IDP source type.</param>
    /// <returns>Idp settings.</returns>
    public Task<IdentitySettings> GetSettingsAsync(ApplicationDbContext dbContext, IDPSource type);

    /// <summary>
    /// Gets enables <see cref="IdentitySettings"/> by type (async).
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    /// <param name="types">IDP source types.</param>
    /// <returns>Enables Idp settings for given types.</returns>
    public Task<List<IdentitySettings>> GetEnabledSettingsAsync(ApplicationDbContext dbContext, List<IDPSource> types);

    /// <summary>
    /// Retrieves all <see cref="IdentitySettings"/>.
    /// </summary>
    /// <param name="dbContext">Db context.</param>
    /// <param name="type">IDP source type.</param>
    /// <param name="sortProperty">Name of property to sort by.</param>
    /// <param name="sortAsc">Specifies if sort is ascending or descending.</param>
    /// <param name="skip">Parameter for pagination. Amount of items in IdentitySettings's table to be skipped from the results returned.</param>
    /// <param name="take">Parameter for pagination. Amount of items in IdentitySettings's table to be return.</param>
    /// <returns><see cref="PaginatedItems{IdentitySettings}"/> object.</returns>
    public Task<PaginatedItems<IdentitySettings>> GetAllSettingsAsync(ApplicationDbContext dbContext,
        IDPSource type,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take);

    /// <summary>
    /// Saves <see cref="IdentitySettings"/> to DB.
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="settings">Idp settings.</param>
    public Task SaveSettingsAsync(ApplicationDbContext dbContext, IdentitySettings settings);

    /// <summary>
    /// Sets enable flag state for <see cref="IdentitySettings"/> (single).
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="enabled">New enable state.</param>
    /// <param name="settingsId">Id of settings to be changed.</param>
    public Task SetEnabledSettingsStateAsync(ApplicationDbContext dbContext, bool enabled, int settingsId);

    /// <summary>
    /// Saves new <see cref="IdentitySettings"/> to DB.
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="newSettings">New idp settings to be saved to db.</param>
    /// <returns>Given <see cref="IdentitySettings"/> with Id property set.</returns>
    public Task<IdentitySettings> AddSettingsAsync(ApplicationDbContext dbContext, IdentitySettings newSettings);

    /// <summary>
    /// Updates <see cref="IdentitySettings"/> in DB (async).
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="type">IDP source type.</param>
    /// <param name="settingsId">Settings id.</param>
    /// <param name="settings">Updated settings.</param>
    /// <returns>The old and the updated settings.</returns>
    public Task<(IdentitySettings settings, IdentitySettings oldValue)> UpdateSettingsAsync(ApplicationDbContext dbContext,
        IDPSource type, int settingsId, IdentitySettings settings);

    /// <summary>
    /// Deletes <see cref="IdentitySettings"/> in DB (async).
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="type">IDP source type.</param>
    /// <param name="settingsId">Settings id.</param>
    /// <returns>Deleted settings.</returns>
    public Task<IdentitySettings> DeleteSettingsAsync(ApplicationDbContext dbContext, IDPSource type, int settingsId);

    /// <summary>
    /// Add <see cref="GraphApiClient"/> associated with Identity settings (async).
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="identitySettingsId">Id of <see cref="IdentitySettings"/>.</param>
    /// <param name="item"><see cref="GraphApiClient"/> to be saved.</param>
    /// <returns>Returns <see cref="GraphApiClient"/>.</returns>
    public Task<GraphApiClient> AddGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId, GraphApiClient item);

    /// <summary>
    /// Get a <see cref="GraphApiClient"/> associated with identity settings (async).
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="identitySettingsId">Id of <see cref="IdentitySettings"/>.</param>
    /// <returns>Found <see cref="GraphApiClient"/> or null.</returns>
    public Task<GraphApiClient> GetGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId);

    /// <summary>
    /// Update a <see cref="GraphApiClient"/> associated with identity settings (async).
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="identitySettingsId">Id of <see cref="IdentitySettings"/>.</param>
    /// <param name="item"><see cref="GraphApiClient"/> to be updated.</param>
    /// <returns>Updated <see cref="GraphApiClient"/>.</returns>
    public Task<GraphApiClient> UpdateGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId, GraphApiClient item);

    /// <summary>
    /// Removed a <see cref="GraphApiClient"/> associated with identity settings (async).
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="identitySettingsId">Id of <see cref="IdentitySettings"/>.</param>
    /// <returns>Rows affected</returns>
    public Task<int> RemoveGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId);

    /// <summary>
    /// Gets the <see cref="GraphApiClient"/> items associated with identity settings (async)
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="identitySettingsId">Ids of <see cref="IdentitySettings"/>.</param>
    /// <returns>Found <see cref="GraphApiClient"/> items.</returns>
    public Task<List<GraphApiClient>> GetGraphApiClientAsync(ApplicationDbContext dbContext, int[] identitySettingsId);
}
