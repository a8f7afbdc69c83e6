/*
 * Declares storage and lookup of device property history. Entries are written per device as string
 * name/value maps, read back as paged views, summarised as table statistics, and removed by device
 * id, by property name, or through a cleanup driven by truncation settings and a scheduler. Some
 * methods take a caller's ApplicationDbContext and others take none.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.ReportEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface IHistoricalStateDatabaseService
    {
        Task InitAsync();

        Task<DatabaseConnectionContext> GetDatabaseConnectionContextAsync();

        Task AddEntryAsync(DatabaseConnectionContext dbContext, IDevice device, Dictionary<string, string> properties, bool isSnapshot);

        /// <summary>
        /// Paging uses skip and take. When getCount is true the total is reported through count,
        /// which C# requires every implementation to assign on each return path.
        /// </summary>
        List<HistoricalDataEntryView> GetHistoricalDataEntries(ApplicationDbContext context, HistoricalDataQueryView queryView, int skip, int take, bool getCount, out long count);

        ValueTask<DBTableStats> GetTableStats();

        Task<ArchivalStatusCode> DBCleanupAsync(DatabaseTruncationConfigView truncationConfig, IDatabaseOperationScheduler scheduler);

        /// <summary>
        /// Because the ids are params, callers may pass them singly or as an array; a call with no
        /// ids passes a zero-length array.
        /// </summary>
        void DeleteHistoricalDataByDeviceIds(ApplicationDbContext context, params int[] deviceIds);

        /// <summary>
        /// Unlike the device-id deletion, this takes no ApplicationDbContext parameter.
        /// </summary>
        void DeleteHistoricalDataByPropertyIds(List<string> propertyNames);

        /// <summary>
        /// Gets history of propertyName and creates Report-friendly PropertyHistoryView
        /// </summary>
        void GetPropertyHistory(PropertyHistoryView propertyHistoryView, System.DateTimeOffset dateTimeOffsetUtc);

        bool AnyHistoricalDataForProperties(List<string> propertyNames);
    }
}
