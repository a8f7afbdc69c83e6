/*
 * Handles database access for rule alerts, taking the ApplicationDbContext on each call rather
 * than holding one. It covers time-filtered, searchable paged listing, creation linked to an
 * existing rule, deletion by rule, and trimming the table toward a target size in gigabytes. Sizes
 * come from table stats built by the injected factory. TryTruncate first reads the current size
 * through TryGetSize, then deletes a share of rows in proportion to how far the table is over
 * target. Each write method calls SaveChanges itself.
 */
using log4net;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Utilities.DbTableStats;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface IRuleAlertsDatabaseService
    {
        RuleAlert CreateRuleAlert(ApplicationDbContext context, int ruleId, string actionName, string[] deviceNames);
        bool TryGetSize(ApplicationDbContext context, out double sizeInGbs);
        bool TryTruncate(ApplicationDbContext context, double toSizeInGbs);
        void DeleteByRuleId(ApplicationDbContext context, int ruleId);
        PaginatedItems<RuleAlert> GetRuleAlerts(ApplicationDbContext context, DateTimeOffset? startTime, DateTimeOffset? endTime, string query, string sortProperty, bool sortAsc, int skip, int take);
    }

    public class RuleAlertsDatabaseService : IRuleAlertsDatabaseService
    {
        private static readonly log4net.ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDatabaseTableStatsFactory DatabaseTableStatsFactory { get; }

        public RuleAlertsDatabaseService(IDatabaseTableStatsFactory databaseTableStatsFactory)
        {
            DatabaseTableStatsFactory = databaseTableStatsFactory;
        }

        public PaginatedItems<RuleAlert> GetRuleAlerts(ApplicationDbContext context,
            DateTimeOffset? startTime, DateTimeOffset? endTime, string query, string sortProperty, bool sortAsc,
            int skip, int take)
        {
            var ruleAlerts = context.RuleAlerts.AsQueryable();

            // A null bound skips its filter, and both bounds are inclusive.
            if (startTime != null) ruleAlerts = ruleAlerts.Where(x => x.TimeStamp >= startTime);
            if (endTime != null) ruleAlerts = ruleAlerts.Where(x => x.TimeStamp <= endTime);

            // A null or empty query gives a null expression, which is passed to Paginate as is.
            var queryExpression = GetQueryExpression(query);
            return ruleAlerts.Paginate(skip, take, queryExpression, sortProperty, sortAsc);
        }

        public RuleAlert CreateRuleAlert(ApplicationDbContext context, int ruleId, string actionName, string[] deviceNames)
        {
            // If the rule id is unknown, a warning is logged and null is returned without saving
            // anything.
            var rule = context.Rules.Find(ruleId);
            if (rule == null)
            {
                Log.Warn($"Rule alert creation: Failed to find rule with id:{ruleId}");
                return null;
            }

            var ruleAlert = new RuleAlert
            {
                Rule = rule,
                ActioName = actionName,
                DevicesNames = deviceNames,
                TimeStamp = DateTimeOffset.UtcNow
            };
            // The alert is saved immediately and the entity returned by Add is handed back.
            var result = context.RuleAlerts.Add(ruleAlert);
            context.SaveChanges();
            return result;
        }

        public void DeleteByRuleId(ApplicationDbContext context, int ruleId)
        {
            context.DeleteWhere<RuleAlert>(x => x.RuleId == ruleId);
            context.SaveChanges();
        }

        public bool TryGetSize(ApplicationDbContext context, out double sizeInGbs)
        {
            var stats = DatabaseTableStatsFactory.CreateDatabaseTableStats(typeof(RuleAlert));
            // If TryCollectStats fails, the && short-circuits and the out value stays 0 with a
            // false result.
            sizeInGbs = 0;

            return stats.TryCollectStats(context, out DataSet tableStats) && stats.TryGetSize(tableStats, out sizeInGbs);
        }

        public bool TryTruncate(ApplicationDbContext context, double sizeInGbs)
        {
            if (!TryGetSize(context, out double currentSize))
                return false;

            // A target equal to or above the current size is rejected, so a true result always
            // means rows were scheduled for deletion.
            if (sizeInGbs >= currentSize)
            {
                Log.Warn($"Attempting to truncate table to a size({sizeInGbs}) >= its current size({currentSize}). Ignoring");
                return false;
            }

            var count = context.RuleAlerts.Count();
            // This assumes size scales with row count. For example, 1000 rows at 4 GB with a 3 GB
            // target gives 1000 × 0.25 = 250 to delete and 750 to keep. The int cast rounds the
            // deletion count down.
            var toDelete = (int)(count * (1 - sizeInGbs / currentSize));
            var toKeep = count - toDelete;
            // Rows are ordered by TimeStamp ascending, and BatchDelete is asked to leave toKeep
            // rows.
            context.BatchDelete<RuleAlert, DateTimeOffset>(x => x.TimeStamp, asc: true, remainedItemsCount: toKeep);
            context.SaveChanges();
            return true;
        }

        private Expression<Func<RuleAlert, bool>> GetQueryExpression(string query)
        {
            // Matches alerts whose action name contains the query text.
            if (!string.IsNullOrEmpty(query))
                return alert => alert.ActioName.Contains(query);
            return null;
        }

    }

}
