using System;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Persistence for rule histories and the results of their actions.
    /// </summary>
    public interface IRuleHistoryDatabaseService
    {
        RuleHistory CreateRuleHistory(ApplicationDbContext context, int ruleId, string actionMessage);

        /// <summary>
        /// Try pattern: when it returns false, sizeInGbs must not be used. The size limit in
        /// PerformBatchDelete depends on this reading.
        /// </summary>
        bool TryGetSize(ApplicationDbContext context, out double sizeInGbs);

        void DeleteByRuleId(ApplicationDbContext context, int ruleId);

        ActionResultHistories CreateActionResultHistory(ApplicationDbContext context,
            int ruleHistoryId, string actionMessage, string[] deviceNames, ActionResultType actionResult);

        /// <summary>
        /// Here startTime and endTime come before ruleHistoryType, which is the reverse of
        /// IRuleHistoryService.
        /// </summary>
        PaginatedItems<RuleHistoryActionResultMap> GetRuleHistories(ApplicationDbContext context,
            int? ruleId,
            DateTimeOffset? startTime,
            DateTimeOffset? endTime,
            RuleHistoryType? ruleHistoryType,
            string query,
            int skip,
            int take);

        /// <summary>
        /// Retrieves a batch of rule histories, respecting the order specification, and deletes them.
        /// Rule history deletion only be performed if the database size is bigger than a specified size limit.
        /// </summary>
        /// <param name="context">The application's database context.</param>
        /// <param name="deleteRowCount">The number of rule histories to delete.</param>
        /// <param name="isOrderAscending">Specifies whether rule histories subject 
        /// to deletion are to be ordered by ascending or descending time order.</param>
        /// <returns>Returns true if any row was deleted; otherwise, false.</returns>
        bool PerformBatchDelete(ApplicationDbContext context, int deleteRowCount, bool isOrderAscending);

        /// <summary>
        /// Returns void despite the Async name, so callers cannot await it or observe when it
        /// finishes.
        /// </summary>
        void DeleteRuleHistoryAsync(ApplicationDbContext context, int ruleHistoryId);
    }
}
