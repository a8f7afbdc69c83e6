/*
 * Declares storage for network inventory: reports, the devices found, the link rows tying devices
 * to a report, report warnings and protocol adapter configs, all on a caller-supplied
 * ApplicationDbContext. Device records stand on their own: they are created, fetched by id or MAC
 * address, paged and deleted. They are tied to a report through InventoryReportDevice rows. Paged
 * reads take PageOptions and return PaginatedItems, and report-scoped members take the report id
 * before their other arguments.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="InventoryReport"/> and connected entities.
/// </summary>
public interface INetworkInventoryDatabaseService
{
    /// <summary>
    /// reportId is nullable here, and GetInventoryStatisticsAsync also defaults it to null.
    /// </summary>
    Task<PaginatedItems<InventorySummary>> GetInventorySummaryAsync(
        ApplicationDbContext context,
        int? reportId,
        PageOptions pageOptions);

    Task<InventoryStatistics> GetInventoryStatisticsAsync(
        ApplicationDbContext context,
        int? reportId = null);

    Task<InventoryReport> CreateReportAsync(ApplicationDbContext context, InventoryReport models);

    Task<InventoryReport> GetReportAsync(ApplicationDbContext context, int id);

    Task<InventoryReport> DeleteReportAsync(ApplicationDbContext context, int id);

    Task<PaginatedItems<InventoryReport>> GetReportsPageAsync(ApplicationDbContext context, PageOptions pageOptions);

    Task<IEnumerable<InventoryReport>> GetReportsWithActiveSearchForTimeAsync(ApplicationDbContext context, DateTimeOffset time);

    Task UpdateReportWarnings(ApplicationDbContext context, int reportId, IEnumerable<InventoryReportWarning> warnings);

    Task<IEnumerable<InventoryReportWarning>> GetReportWarningsAsync(ApplicationDbContext context, int id);

    Task<IEnumerable<InventoryReportProtocolAdapterConfig>> DeleteReportConfigsAsync(ApplicationDbContext context, IEnumerable<int> configsIds);

    Task<IEnumerable<InventoryDevice>> CreateDevicesAsync(ApplicationDbContext context, IEnumerable<InventoryDevice> model);

    Task<IEnumerable<InventoryDevice>> GetDevicesAsync(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Returns the affected devices, while RemoveDeviceIdsAsync takes the same kind of id list and
    /// returns nothing.
    /// </summary>
    Task<IEnumerable<InventoryDevice>> DeleteDevicesAsync(ApplicationDbContext context, IEnumerable<int> ids);

    Task<PaginatedItems<InventoryDevice>> GetDevicesPageAsync(ApplicationDbContext context, PageOptions pageOptions);

    Task<IEnumerable<InventoryDevice>> GetDevicesByMacAdressesAsync(ApplicationDbContext context, IEnumerable<string> macs);

    Task CreateReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<InventoryReportDevice> models);

    Task<IEnumerable<InventoryReportDevice>> GetReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<int> deviceIds);

    /// <summary>
    /// Takes a report id and device ids, and returns InventoryDevice records rather than the
    /// InventoryReportDevice link type.
    /// </summary>
    Task<IEnumerable<InventoryDevice>> DeleteReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<int> deviceIds);

    Task<PaginatedItems<InventoryReportDevice>> GetReportDevicesPageAsync(ApplicationDbContext context, int reportId, PageOptions pageOptions);

    /// <summary>
    /// This overload takes selected device ids for the report. MarkReportAllDevicesAsSeenAsync
    /// covers the whole report with no id list.
    /// </summary>
    Task MarkReportDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> ids);

    Task MarkReportAllDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId);

    /// <summary>
    /// Takes protocol adapter ids, whereas DeleteReportConfigsAsync takes config ids and returns
    /// InventoryReportProtocolAdapterConfig rows.
    /// </summary>
    Task CleanupWhenProtocolAdapterDeletedAsync(ApplicationDbContext context, IEnumerable<int> protocolAdapterIds);

    /// <summary>
    /// Removes all <see cref="InventoryDevice" /> entities with specified identifiers.
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="ids">Inventory device identifiers to be removed.</param>
    Task RemoveDeviceIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> ids);
}
