/*
 * Stores and reads saved searches through an Entity Framework Core context that the caller passes
 * into each method. Create, delete and update each commit at once with SaveChangesAsync, while the
 * two readers only query. Delete and update look the search up by id; if none matches, they log
 * the id and throw EntityNotFoundException with the invalid-saved-search error code. Both readers
 * return results newest-modified first.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// implementation of  <see cref="ISavedSearchesDatabaseService"/>  
/// </summary>
public class SavedSearchesDatabaseService : ISavedSearchesDatabaseService
{
    /// <summary>
    /// The logger's context is the declaring type of this static initializer, found through
    /// reflection.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// <see cref="ISavedSearchesDatabaseService.CreateSavedSearchAsync"/>
    /// </summary>
    public async Task CreateSavedSearchAsync(ApplicationDbContext databaseContext, SavedSearch savedSearch)
    {
        // AddAsync only starts tracking the entity; nothing is written until the SaveChangesAsync
        // call that follows.
        await databaseContext.SavedSearches.AddAsync(savedSearch).ConfigureAwait(true);
        await databaseContext.SaveChangesAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// <see cref="ISavedSearchesDatabaseService.DeleteSavedSearchAsync"/>
    /// </summary>
    public async Task<SavedSearch> DeleteSavedSearchAsync(ApplicationDbContext databaseContext, int searchId)
    {
        var search = await databaseContext.SavedSearches.FirstOrDefaultAsync(x => x.Id == searchId).ConfigureAwait(true);

        if (search is null)
        {
            Log.Error("Delete Saved search failed. Invalid search Id {SearchId}", searchId);
            throw new EntityNotFoundException(ErrorCode.InvalidSavedSearchId);
        }

        // Remove only marks the tracked entity as deleted. The entity is still returned after
        // saving, so callers keep its values.
        databaseContext.SavedSearches.Remove(search);
        await databaseContext.SaveChangesAsync().ConfigureAwait(true);

        return search;
    }

    /// <summary>
    /// <see cref="ISavedSearchesDatabaseService.UpdateSavedSearchAsync"/>
    /// </summary> 
    public async Task<(SavedSearch OldSearch, SavedSearch NewSearch)> UpdateSavedSearchAsync(ApplicationDbContext context, int searchId, string name, string queryJson, bool containsCA)
    {
        var existingSearch = await context.SavedSearches.FirstOrDefaultAsync(x => x.Id == searchId).ConfigureAwait(true);

        if (existingSearch is null)
        {
            Log.Error("Update Saved search failed. Invalid search Id {SearchId}", searchId);
            throw new EntityNotFoundException(ErrorCode.InvalidSavedSearchId);
        }
        
        // The copy is taken before any property is changed, so the first tuple item keeps the
        // values from before the edit.
        var copy = existingSearch.Clone();
        
        existingSearch.Query = queryJson;
        existingSearch.Name = name;
        // Setting the UTC time here moves this search to the front of the date-descending reads
        // below.
        existingSearch.LastModifiedDate = DateTime.UtcNow;
        existingSearch.ContainsCustomAttribute = containsCA;

        // The changed properties are tracked on the loaded entity, so this one save writes them
        // without any explicit Update call.
        await context.SaveChangesAsync().ConfigureAwait(true);

        return (copy, existingSearch);
    }

    /// <summary>
    /// <see cref="ISavedSearchesDatabaseService.GetSavedSearchesAsync"/>
    /// </summary>
    public async Task<List<SavedSearch>> GetSavedSearchesAsync(ApplicationDbContext databaseContext, SavedSearchType searchType, int take)
    {
        // Filters by type, then sorts, then applies take. For example, 12 matches with take 5 give
        // the 5 most recently modified searches.
        return await databaseContext.SavedSearches.Where(ss => ss.SearchType == searchType)
                                                  .OrderByDescending(s => s.LastModifiedDate)
                                                  .Take(take)
                                                  .ToListAsync()
                                                  .ConfigureAwait(true);
    }

    /// <summary>
    /// <see cref="ISavedSearchesDatabaseService.GetSavedSearchesWithCustomAttrbuteAsync"/>
    /// </summary> 
    public async Task<(int totalCount, List<SavedSearch> savedSearch)> GetSavedSearchesWithCustomAttrbuteAsync(ApplicationDbContext databaseContext, int? take = null)
    {
        var savedSearchesQuery = databaseContext.SavedSearches
                                                .Where(s => s.ContainsCustomAttribute == true)
                                                .OrderByDescending(s => s.LastModifiedDate);

        // With take, two queries run: a count over all matches and a limited page. For example, 30
        // matches with take 10 return (30, ten searches). Without take, one query runs and the
        // count is the list length.
        if (take.HasValue)
        {
            var total = await savedSearchesQuery.CountAsync().ConfigureAwait(true);
            var savedSearches = await savedSearchesQuery.Take(take.Value).ToListAsync()
                                                        .ConfigureAwait(true);
            return (total, savedSearches);
        }

        var allResults = await savedSearchesQuery.ToListAsync()
                                                 .ConfigureAwait(true);
        return (allResults.Count, allResults);
    }
}
