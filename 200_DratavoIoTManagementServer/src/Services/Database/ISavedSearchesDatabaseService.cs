/*
 * Declares storage for saved searches: creating, updating and deleting them, and listing them by
 * search type or by whether they use custom attributes.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SavedSearches;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface ISavedSearchesDatabaseService
    {
        /// <summary>
        /// Returns the search as it was before the update together with its new state.
        /// </summary>
        Task<(SavedSearch Old, SavedSearch New)> UpdateSavedSearchAsync(ApplicationDbContext context, int searchId, string name, string queryJson, bool containsCA);

        Task<List<SavedSearch>> GetSavedSearchesAsync(ApplicationDbContext databaseContext, SavedSearchType searchType, int take);

        Task CreateSavedSearchAsync(ApplicationDbContext databaseContext, SavedSearch savedSearch);

        Task<SavedSearch> DeleteSavedSearchAsync(ApplicationDbContext databaseContext, int searchId);

        /// <summary>
        /// take is optional and nullable. The result pairs a total count with the entries.
        /// </summary>
        Task<(int TotalCount, List<SavedSearch> Entries)> GetSavedSearchesWithCustomAttrbuteAsync(ApplicationDbContext databaseContext, int? take = null);
    }
}
