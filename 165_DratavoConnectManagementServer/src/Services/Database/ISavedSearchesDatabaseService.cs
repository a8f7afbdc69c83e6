/*
 * Declares create, delete, update and listing of saved searches. All methods are asynchronous and
 * take a database context.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface ISavedSearchesDatabaseService
{
    Task CreateSavedSearchAsync(ApplicationDbContext databaseContext, SavedSearch savedSearch);

    Task<SavedSearch> DeleteSavedSearchAsync(ApplicationDbContext databaseContext, int searchId);

    /// <summary>
    /// Returns the search before and after the update. The new name, query JSON and containsCA flag
    /// are passed directly.
    /// </summary>
    Task<(SavedSearch OldSearch, SavedSearch NewSearch)> UpdateSavedSearchAsync(ApplicationDbContext context, int searchId, string name, string queryJson, bool containsCA);

    /// <summary>
    /// Lists searches of one SavedSearchType, limited by take.
    /// </summary>
    Task<List<SavedSearch>> GetSavedSearchesAsync(ApplicationDbContext databaseContext, SavedSearchType searchType, int take);

    /// <summary>
    /// take is optional here and a total count is returned beside the list.
    /// </summary>
    Task<(int totalCount, List<SavedSearch> savedSearch)> GetSavedSearchesWithCustomAttrbuteAsync(ApplicationDbContext databaseContext, int? take = null);
}
