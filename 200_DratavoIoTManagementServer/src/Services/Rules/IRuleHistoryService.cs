using System;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services.Rules
{
    /// <summary>
    /// Service for managing rule histories, which represent the history of rule-triggering events and automation actions sent.
    /// </summary>
    public interface IRuleHistoryService
    {        
        /// <summary>
        /// Gets the rule histories based on the given filter parameters.
        /// </summary>
        /// <param name="context">The application database context.</param>
        /// <param name="ruleId">The ruleId to filter rule histories. If no ruleId is 
        /// specified (i.e., null) then there is no filter on the ruleId.</param>
        /// <param name="ruleHistoryType">The type of rule histories (e.g., action, firing, etc.)</param>
        /// <param name="startTime">The start time to filter by.</param>
        /// <param name="endTime">The end time to filter by.</param>
        /// <param name="query">The search query for rule histories based on the rule history field.</param>
        /// <param name="skip">The number of rule histories to skip.</param>
        /// <param name="take">The number of rule histories to be taken.</param>
        PaginatedItems<RuleHistoryView> GetRuleHistories(
            ApplicationDbContext context,
            int? ruleId,
            RuleHistoryType? ruleHistoryType,
            DateTimeOffset? startTime,
            DateTimeOffset? endTime,
            string query,
            int skip,
            int take);

        /// <summary>
        /// Logs a rule history action execution event
        /// </summary>
        /// <param name="ruleId">The Rule ID</param>
        /// <param name="actionCount">The number of actions sent</param>
        RuleHistory LogRuleActionExecution(int ruleId, int actionCount);

        /// <summary>
        /// Logs a rule history action failure event
        /// </summary>
        /// <param name="deviceNames">Name of Devices</param>
        /// <param name="actionName">Name of action</param>
        /// <param name="ruleHistoryId">Rule History Id.</param>
        void LogRuleActionFailure(string[] deviceNames, string actionName, int? ruleHistoryId);
    }
}
