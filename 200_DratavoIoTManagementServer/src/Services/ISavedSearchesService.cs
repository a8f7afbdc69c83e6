using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SavedSearches;
using Dratavo.IoT.ManagementServer.WebEntities.SavedSearch;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Service to deal with saved search operations.
/// </summary>
public interface ISavedSearchesService
{
    /// <summary>
    /// Creates Saved Search.
    /// </summary>
    Task CreateSavedSearchAsync(ApplicationDbContext databaseContext, InputSavedSearchView savedSearchView);

    /// <summary>
    /// Deletes SavedSearch.
    /// </summary>
    Task DeleteSavedSearchAsync(ApplicationDbContext databaseContext, int searchId);

    /// <summary>
    /// Updates Saved Search.
    /// </summary>
    Task UpdateSavedSearchAsync(ApplicationDbContext databaseContext, InputSavedSearchView savedSearchView, int searchId);

    /// <summary>
    /// Gets recently created saved searches
    /// </summary>
    Task<List<SavedSearchView>> GetSavedSearchesAsync(ApplicationDbContext databaseContext, SavedSearchType searchType, int take);
}
