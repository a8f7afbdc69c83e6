/*
 * Validates, stores, lists, updates and deletes saved filter queries, writing an audit record for
 * every change. When a search is created or updated, its query is serialized to JSON for storage
 * and visited by a type-specific expression builder. That builder counts the conditions against a
 * limit and reports whether any custom attributes are used. Reading reverses the JSON step,
 * turning each stored string back into a query object. Every method logs a failure and then
 * rethrows it, so the caller still sees the original exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.SavedSearch;

namespace Dratavo.Connect.ManagementServer.Services;

public class SavedSearchesService : ISavedSearchesService
{
    /// <summary>
    /// Create and update reject any query whose expression builder counts more conditions than
    /// this.
    /// </summary>
    public static readonly int MaxSearchConditionsAllowed = 32;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    public SavedSearchesService(ISavedSearchesDatabaseService savedSearchesDatabase, IAuditLoggingService auditLoggingService)
    {
        SavedSearchesDatabaseService = savedSearchesDatabase;
        AuditLoggingService = auditLoggingService;
    }

    private ISavedSearchesDatabaseService SavedSearchesDatabaseService { get; }
    private IAuditLoggingService AuditLoggingService { get; }

    /// <summary>
    /// Create a new SavedSearch and store it into database
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="savedSearchView">Saved search to be created</param>
    /// <returns> <see cref="Task"/> representing the work performed </returns>
    public async Task CreateSavedSearchAsync(ApplicationDbContext context, InputSavedSearchView savedSearchView)
    {
        try
        {
            // A null view, or a SearchType that is not a named SavedSearchType value, is rejected
            // before any serialization or database work happens.
            if (savedSearchView is null || !Enum.IsDefined(typeof(SavedSearchType), savedSearchView.SearchType))
            {
                throw new Exception($"Saved search is of invalid type {savedSearchView?.SearchType}");
            }

            // The query is stored as the JSON text of the object the caller sent, and
            // GetSavedSearchesAsync deserializes that text again.
            var queryJson = JsonSerializer.SerializeToNode(savedSearchView.Query)!.ToJsonString();
            var expressionBuilder = GetExpressionBuilder(savedSearchView);
            // Visiting the query fills the builder, which then supplies the condition count and
            // the custom-attribute flag used below.
            savedSearchView.Query.Accept(expressionBuilder);

            if (expressionBuilder.GetConditionsCount() > MaxSearchConditionsAllowed)
            {
                throw new InvalidArgumentException(ErrorCode.SavedSearchConditionsLimitExceeded, $"{savedSearchView.SearchType} Search has exceeded the conditions limit");
            }

            // This flag is stored together with the search, so it can be known without parsing the
            // JSON again.
            var containsCustomAttribute = expressionBuilder.ContainsCustomAttributes();

            var savedSearchInfo = new Dratavo.Connect.ManagementServer.DataStructures.SavedSearches.SavedSearch
            {
                Name = savedSearchView.Name,
                Query = queryJson,
                SearchType = savedSearchView.SearchType,
                LastModifiedDate = DateTimeOffset.UtcNow,
                ContainsCustomAttribute = containsCustomAttribute
            };
            await SavedSearchesDatabaseService.CreateSavedSearchAsync(context, savedSearchInfo);
            // The Id is read only after the database call and is then passed to the audit log
            // together with the stored entity.
            AuditLoggingService.SavedSearchCreated(savedSearchInfo.Id, savedSearchInfo);
        }
        catch (Exception e)
        {
            // The null-conditional access keeps this logging from failing when the original error
            // was a null view.
            Log.Error(e, "Failed to create saved search with Name {Name}", savedSearchView?.Name);
            throw;
        }
    }

    /// <summary>
    /// Get SavedSearches from the database and convert them into collection of SavedSearchView that can be consumed by the web facing API
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="searchType">Type of saved search</param>
    /// <param name="take">Amount of request to the server at once</param>
    /// <returns>
    /// <see cref="Task"/> representing the work performed
    /// <br/>A <see cref="List{SavedSearchView}"/> containing saved search info of type provided
    /// </returns>
    public async Task<List<SavedSearchView>> GetSavedSearchesAsync(ApplicationDbContext context, SavedSearchType searchType, int take)
    {
        try
        {
            // The take value is passed through without change and limits how many rows the
            // database service returns.
            var savedSearches = await SavedSearchesDatabaseService.GetSavedSearchesAsync(context, searchType, take);
            var savedSearchesView = new List<SavedSearchView>();
            foreach (var savedSearch in savedSearches)
            {
                // Every stored query is read back as the base filter type it was serialized from
                // when created or updated.
                var query = JsonSerializer.Deserialize<FilterExBoolBase>(savedSearch.Query);
                savedSearchesView.Add(new SavedSearchView
                {
                    Id = savedSearch.Id,
                    Name = savedSearch.Name,
                    SavedSearchType = savedSearch.SearchType,
                    Query = query
                });
            }

            return savedSearchesView;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to get {SavedSearchType} saved searches", searchType);
            throw;
        }
    }

    /// <summary>
    /// Delete a selected saved search based on the id provided
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="id">Id of the saved search</param>
    /// <returns>
    /// <see cref="Task"/> representing the work performed
    /// </returns>
    public async Task DeleteSavedSearchAsync(ApplicationDbContext context, int id)
    {
        try
        {
            var deletedSavedSearch = await SavedSearchesDatabaseService.DeleteSavedSearchAsync(context, id);
            // The audit log receives the entity that the database service returns for the deleted
            // row.
            AuditLoggingService.SavedSearchDeleted(id, deletedSavedSearch);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to delete saved search with Id: {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Update a saved search with a matching id with the information provided through <see cref="InputSavedSearchView"/>
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="savedSearchView">Updated saved search details</param>
    /// <param name="id">Saved search id</param>
    /// <returns> <see cref="Task"/> representing the work performed </returns>
    public async Task UpdateSavedSearchAsync(ApplicationDbContext context, InputSavedSearchView savedSearchView, int id)
    {
        try
        {
            // These checks match CreateSavedSearchAsync, so updates are held to the same type
            // rule, condition limit and custom-attribute detection.
            if (savedSearchView is null || !Enum.IsDefined(typeof(SavedSearchType), savedSearchView.SearchType))
            {
                throw new Exception($"Saved search is of invalid type {savedSearchView?.SearchType}");
            }

            var queryJson = JsonSerializer.SerializeToNode(savedSearchView.Query)!.ToJsonString();
            var expressionBuilder = GetExpressionBuilder(savedSearchView);
            savedSearchView.Query.Accept(expressionBuilder);

            if (expressionBuilder.GetConditionsCount() > MaxSearchConditionsAllowed)
            {
                throw new InvalidArgumentException(ErrorCode.SavedSearchConditionsLimitExceeded,
                    $"{savedSearchView.SearchType} saved search has exceeded the conditions limit");
            }

            var containsCustomAttribute = expressionBuilder.ContainsCustomAttributes();

            // The database service returns both the state before the change and the state after
            // it, and the audit log records both.
            var (originalSavedSearch, updatedSavedSearch) =
                await SavedSearchesDatabaseService.UpdateSavedSearchAsync(context, id, savedSearchView.Name, queryJson, containsCustomAttribute);

            AuditLoggingService.SavedSearchUpdated(id, originalSavedSearch, updatedSavedSearch);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to update {SavedSearchType} saved search with Id: {Id} and Name {Name}", savedSearchView?.SearchType, id, savedSearchView?.Name);
            throw;
        }
    }

    /// <summary>
    /// Each supported search type gets its own builder with that type's primary tables; any other
    /// value returns null.
    /// </summary>
    private static FilterExpressionBuilder? GetExpressionBuilder(InputSavedSearchView savedSearchView)
    {
        FilterExpressionBuilder? expressionBuilder = null;
        switch (savedSearchView.SearchType)
        {
            case SavedSearchType.Device:
                expressionBuilder = new DeviceFilterExpressionBuilder(new DeviceDataQueryBuilder.PrimaryTables());
                break;
            case SavedSearchType.AutoGroupMapping:
                expressionBuilder = new GroupMappingFilterExpressionBuilder(new GroupMappingDataQueryBuilder.PrimaryTables());
                break;
            case SavedSearchType.Rule:
                expressionBuilder = new RulesFilterExpressionBuilder(new RulesDataQueryBuilder.PrimaryTables());
                break;
        }

        return expressionBuilder;
    }
}
