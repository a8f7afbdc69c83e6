using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Stores and retrieves sign-in provider settings by id, name or IDPSource, along with the
    /// Graph API client attached to a settings record. Every member works on the
    /// ApplicationDbContext the caller passes in.
    /// </summary>
    public interface IIdentityDatabaseService
    {
        /// <summary>
        /// Returns active IDP settings
        /// </summary>
        Task<IdentitySettings> GetActiveIDPSettingsAsync(ApplicationDbContext dbContext);

        /// <summary>
        /// Returns active IDP settings by type
        /// </summary>
        Task<IdentitySettings> GetActiveIDPSettingsByTypeAsync(ApplicationDbContext dbContext, IDPSource type);

        /// <summary>
        /// Returns settings by id
        /// </summary>
        Task<IdentitySettings> GetSettingsByIdAsync(ApplicationDbContext dbContext, int settingsIds);

        /// <summary>
        /// Returns settings by name
        /// </summary>
        Task<IdentitySettings> GetSettingsByNameAsync(ApplicationDbContext dbContext, string name, IDPSource type);

        /// <summary>
        /// Returns settings by type
        /// </summary>
        Task<IdentitySettings> GetSettingsAsync(ApplicationDbContext dbContext, IDPSource type);

        /// <summary>
        /// Gets a list of enabled settings.
        /// </summary>
        /// <param name="dbContext">Database context.</param>
        /// <param name="types">Type for which to identify an enabled settings.</param>
        /// <returns>List of enabled settings for the provided types</returns>
        Task<List<IdentitySettings>> GetEnabledSettingsAsync(ApplicationDbContext dbContext, List<IDPSource> types);

        /// <summary>
        /// Gets settings page
        /// </summary>
        Task<PaginatedItems<IdentitySettings>> GetAllSettingsAsync(ApplicationDbContext dbContext, IDPSource type, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Save settings
        /// </summary>
        Task SaveSettingsAsync(ApplicationDbContext dbContext, IdentitySettings settings);

        /// <summary>
        /// Set enabled state
        /// </summary>
        Task SetEnabledSettingsStateAsync(ApplicationDbContext dbContext, bool enabled, int settingsId);
        /// <summary>
        /// Returns the stored settings as added, so the caller can read values assigned on save.
        /// </summary>
        Task<IdentitySettings> AddSettingsAsync(ApplicationDbContext dbContext, IdentitySettings newSettings);

        /// <summary>
        /// The tuple gives both the state before the update and the updated settings, so callers
        /// can compare or record both. The type and id must both be supplied.
        /// </summary>
        Task<(IdentitySettings oldSettings, IdentitySettings settings)> UpdateSettingsAsync(ApplicationDbContext dbContext, IDPSource type, int settingsId, IdentitySettings settings);
        /// <summary>
        /// Takes both type and id, and returns the removed settings.
        /// </summary>
        Task<IdentitySettings> DeleteSettingsAsync(ApplicationDbContext dbContext, IDPSource type, int settingsId);

        /// <summary>
        /// A Graph API client is keyed by the id of the identity settings it belongs to, not by an
        /// id of its own.
        /// </summary>
        Task<GraphApiClient> AddGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId, GraphApiClient item);
        /// <summary>
        /// Single-settings lookup. The overload below takes an array of settings ids and returns a
        /// list.
        /// </summary>
        Task<GraphApiClient> GetGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId);
        /// <summary>
        /// Looks the client up by the owning settings id.
        /// </summary>
        Task<GraphApiClient> UpdateGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId, GraphApiClient item);
        /// <summary>
        /// Returns an int count rather than the removed entity.
        /// </summary>
        Task<int> RemoveGraphApiClientAsync(ApplicationDbContext dbContext, int identitySettingsId);
        /// <summary>
        /// Bulk form of the lookup above. It returns a list, one entry per matching client.
        /// </summary>
        Task<List<GraphApiClient>> GetGraphApiClientAsync(ApplicationDbContext dbContext, int[] identitySettingsId);
    }
}
