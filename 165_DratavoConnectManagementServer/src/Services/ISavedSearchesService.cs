using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.WebEntities.SavedSearch;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Every method works on the database context the caller passes in.
/// </summary>
public interface ISavedSearchesService
{
    /// <summary>
    /// Creates a new saved search
    /// </summary>
    /// <param name="databaseContext">DRATAVO Connect database context</param>
    /// <param name="savedSearchView">Model to create the saved search with</param>
    Task CreateSavedSearchAsync(ApplicationDbContext databaseContext, InputSavedSearchView savedSearchView);

    /// <summary>
    /// Deletes a saved search with the given ID
    /// </summary>
    /// <param name="databaseContext">DRATAVO Connect database context</param>
    /// <param name="searchId">ID of the saved search to delete</param>
    Task DeleteSavedSearchAsync(ApplicationDbContext databaseContext, int searchId);

    /// <summary>
    /// Updates the existing saved search name and parameters
    /// </summary>
    /// <param name="databaseContext">DRATAVO Connect database context</param>
    /// <param name="savedSearchView">Model to update the saved search with</param>
    /// <param name="searchId">ID of the saved search to update</param>
    Task UpdateSavedSearchAsync(ApplicationDbContext databaseContext, InputSavedSearchView savedSearchView, int searchId);

    /// <summary>
    /// Returns all saved searches in the DRATAVO Connect database
    /// </summary>
    /// <param name="databaseContext">DRATAVO Connect database context</param>
    /// <param name="searchType">Type of the search for which to retrieve saved searches</param>
    /// <param name="take">The amount of searches to take</param>
    Task<List<SavedSearchView>> GetSavedSearchesAsync(ApplicationDbContext databaseContext, SavedSearchType searchType, int take);
}
