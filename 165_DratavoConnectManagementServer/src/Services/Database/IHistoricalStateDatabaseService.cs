/*
 * Declares operations on the historical database, which is reached through a
 * DatabaseConnectionContext rather than the ApplicationDbContext used elsewhere. AddEntryAsync
 * writes a device's property map, flagged as a snapshot or not, through such a context. Reads mix
 * access styles: GetHistoricalDataEntries takes an ApplicationDbContext, while the members keyed
 * by property names take no context.
 */
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Archival;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for handling operation on historical database.
/// </summary>
public interface IHistoricalStateDatabaseService
{
    Task InitAsync();

    /// <summary>
    /// Gets an opened connection to the historical database (async).
    /// </summary>
    /// <returns>An instance of <see cref="DatabaseConnectionContext"/>.</returns>
    Task<DatabaseConnectionContext> GetDatabaseConnectionContextAsync();

    Task AddEntryAsync(DatabaseConnectionContext dbContext, IDevice device, Dictionary<string, string> properties, bool isSnapshot);

    /// <summary>
    /// Pages by skip and take. getCount is a flag passed together with the out count.
    /// </summary>
    List<HistoricalDataEntryView> GetHistoricalDataEntries(ApplicationDbContext context, HistoricalDataQueryView queryView, int skip, int take, bool getCount, out long count);
    ValueTask<DBTableStats> GetTableStats();
    /// <summary>
    /// Takes a truncation config and a scheduler, and reports its outcome as an ArchivalStatusCode.
    /// </summary>
    Task<ArchivalStatusCode> DBCleanupAsync(DatabaseTruncationConfigView truncationConfig, IDatabaseOperationScheduler scheduler);
    void DeleteHistoricalDataByDeviceIds(ApplicationDbContext context, params int[] deviceIds);
    void DeleteHistoricalDataByPropertyIds(List<string> propertyNames);
    void GetPropertyHistory(PropertyHistoryView propertyHistoryView, DateTimeOffset dateTimeOffsetUtc);
    bool AnyHistoricalDataForProperties(List<string> propertyNames);
}
