/*
 * Validates, measures and stores saved searches, then records each change with the audit logger.
 * Create and update serialize the incoming query tree to a JSON string, run a type-specific
 * expression builder over the tree to count its conditions and detect custom attributes, and
 * reject the request past the condition limit before any database call. Reads turn the stored JSON
 * back into query trees. Every public method logs a failure with its own context and rethrows the
 * original exception to the caller.
 */
using Serilog;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SavedSearches;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.SavedSearch;
using System.Text.Json;

namespace Dratavo.IoT.ManagementServer.Services
{
    public class SavedSearchesService : ISavedSearchesService
    {
        /// <summary>
        /// Reflection resolves the declaring type, so log events carry SavedSearchesService as
        /// their source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// The limit is inclusive: a query whose builder reports 32 conditions is stored, while one
        /// reporting 33 is rejected with InvalidSearchExpressionConditionsCount.
        /// </summary>
        public static readonly int MaxSearchConditionsAllowed = 32;

        public SavedSearchesService(ISavedSearchesDatabaseService savedSearchesDatabase, IAuditLoggingService auditLoggingService)
        {
            SavedSearchesDatabaseService = savedSearchesDatabase;
            AuditLoggingService = auditLoggingService;
        }

        private ISavedSearchesDatabaseService SavedSearchesDatabaseService { get; }
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// The type check, serialization, visiting and limit check all run before the record is
        /// written, so a rejected query leaves nothing in the database and no audit entry.
        /// </summary>
        public async Task CreateSavedSearchAsync(ApplicationDbContext context, InputSavedSearchView savedSearchView)
        {
            try
            {
                // Enum.IsDefined rejects a value cast into SavedSearchType that matches no named
                // member, and the same branch catches a null view; the message then shows the raw
                // value, or nothing for null.
                if (savedSearchView is null || !Enum.IsDefined(typeof(SavedSearchType), savedSearchView.SearchType))
                {
                    throw new Exception($"Saved search is of invalid type {savedSearchView?.SearchType}");
                }

                // This JSON text is the stored form of the query; GetSavedSearchesAsync later
                // deserializes it back as FilterExBoolBase.
                string jsonStringForm = JsonSerializer.SerializeToNode(savedSearchView.Query)!.ToJsonString();

                var searchExpressionBuilder = GetExpressionBuilder(savedSearchView);
                // The builder visits the query tree, and only after this call are its condition
                // count and custom-attribute flag meaningful.
                savedSearchView.Query.Accept(searchExpressionBuilder);

                if (searchExpressionBuilder.GetConditionsCount() > MaxSearchConditionsAllowed)
                {
                    throw new InvalidArgumentException(ErrorCode.InvalidSearchExpressionConditionsCount, $"{savedSearchView.SearchType} Search has exceeded the conditions limit");
                }

                bool containCustomAttributes = searchExpressionBuilder.ContainsCustomAttributes();

                var savedSearch = new DataStructures.SavedSearches.SavedSearch
                {
                    Name = savedSearchView.Name,
                    Query = jsonStringForm,
                    SearchType = savedSearchView.SearchType,
                    LastModifiedDate = DateTimeOffset.UtcNow,
                    ContainsCustomAttribute = containCustomAttributes
                };

                await SavedSearchesDatabaseService.CreateSavedSearchAsync(context, savedSearch);
                // savedSearch.Id is read after the database call, so the audit entry gets whatever
                // Id that call left on the object.
                AuditLoggingService.SavedSearchCreated(savedSearch.Id, savedSearch);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to create saved search with Name {Name}", savedSearchView?.Name);
                // A bare throw keeps the original exception and stack trace, so callers still
                // receive InvalidArgumentException with its error code.
                throw;
            }
        }

        /// <summary>
        /// take is passed straight to the database service. Each record's Query string is
        /// deserialized into a filter tree, and a malformed string raises an exception that is
        /// logged here and rethrown.
        /// </summary>
        public async Task<List<SavedSearchView>> GetSavedSearchesAsync(ApplicationDbContext context, SavedSearchType searchType, int take)
        {
            try
            {
                var savedSearchEntities = await SavedSearchesDatabaseService.GetSavedSearchesAsync(context, searchType, take);
                var savedSearchViews = new List<SavedSearchView>();
                foreach (var searchEntity in savedSearchEntities)
                {
                    var filter = JsonSerializer.Deserialize<FilterExBoolBase>(searchEntity.Query)!;
                    savedSearchViews.Add(new SavedSearchView
                    {
                        Id = searchEntity.Id,
                        Name = searchEntity.Name,
                        SavedSearchType = searchEntity.SearchType,
                        Query = filter
                    });
                }
                return savedSearchViews;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get {SavedSearchType} saved searches", searchType);
                throw;
            }
        }

        public async Task DeleteSavedSearchAsync(ApplicationDbContext context, int id)
        {
            try
            {
                // The database service returns the removed record, so the audit log keeps its
                // contents alongside the Id.
                var entity = await SavedSearchesDatabaseService.DeleteSavedSearchAsync(context, id);
                AuditLoggingService.SavedSearchDeleted(id, entity);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to delete saved search with Id: {Id}", id);
                throw;
            }
        }

        /// <summary>
        /// Runs the same validation as creation, but the search type itself is not written: only
        /// name, query text and the custom-attribute flag go to the database.
        /// </summary>
        public async Task UpdateSavedSearchAsync(ApplicationDbContext context, InputSavedSearchView savedSearchView, int id)
        {
            try
            {
                if (savedSearchView is null || !Enum.IsDefined(typeof(SavedSearchType), savedSearchView.SearchType))
                {
                    throw new Exception($"Saved search is of invalid type {savedSearchView?.SearchType}");
                }

                string jsonStringForm = JsonSerializer.SerializeToNode(savedSearchView.Query)!.ToJsonString();

                var searchExpressionBuilder = GetExpressionBuilder(savedSearchView);
                savedSearchView.Query.Accept(searchExpressionBuilder);

                if (searchExpressionBuilder.GetConditionsCount() > MaxSearchConditionsAllowed)
                {
                    throw new InvalidArgumentException(ErrorCode.InvalidSearchExpressionConditionsCount, $"{savedSearchView.SearchType} saved search has exceeded the conditions limit");
                }

                bool containCustomAttributes = searchExpressionBuilder.ContainsCustomAttributes();

                // The database service returns the record before and after the change, and the
                // audit call takes them in new-then-old order.
                var (oldValue, newValue) = await SavedSearchesDatabaseService.UpdateSavedSearchAsync(context, id, savedSearchView.Name, jsonStringForm, containCustomAttributes);
                AuditLoggingService.SavedSearchUpdated(id, newValue, oldValue);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to update {SavedSearchType} saved search with Id: {Id} and Name {Name}", savedSearchView?.SearchType, id, savedSearchView?.Name);
                throw;
            }
        }

        /// <summary>
        /// Picks the builder that matches the search type and gives each one fresh primary-table
        /// metadata from its data query builder. A type outside the three cases yields null.
        /// </summary>
        private static FilterExpressionBuilder? GetExpressionBuilder(InputSavedSearchView savedSearchView)
        {
            FilterExpressionBuilder? searchExpressionBuilder = null;

            switch (savedSearchView.SearchType)
            {
                case SavedSearchType.Device:
                    searchExpressionBuilder = new DeviceFilterExpressionBuilder(new DeviceDataQueryBuilder.PrimaryTables());
                    break;
                case SavedSearchType.GroupMappingConfiguration:
                    searchExpressionBuilder = new GroupMappingFilterExpressionBuilder(new GroupMappingDataQueryBuilder.PrimaryTables());
                    break;
                case SavedSearchType.Rule:
                    searchExpressionBuilder = new RulesFilterExpressionBuilder(new RulesDataQueryBuilder.PrimaryTables());
                    break;
            }

            return searchExpressionBuilder;
        }
    }
}
