/*
 * Declares data access for network inventory: reports and their warnings and protocol adapter
 * configs, a shared set of inventory devices, and the links between reports and devices with a
 * seen marker. Every method takes the caller's ApplicationDbContext. List views page through
 * PageOptions and return PaginatedItems, while bulk operations accept id or MAC address
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface INetworkInventoryDatabaseService
    {
        /// <summary>
        /// reportId is nullable here and in the statistics query, where it defaults to null when
        /// omitted.
        /// </summary>
        Task<PaginatedItems<InventorySummary>> GetInventorySummaryAsync(ApplicationDbContext context, int? reportId, PageOptions pageOptions);

        Task<InventoryStatistics> GetInventoryStatisticsAsync(ApplicationDbContext context, int? reportId = null);

        Task<InventoryReport> CreateReportAsync(ApplicationDbContext context, InventoryReport models);

        Task<InventoryReport> GetReportAsync(ApplicationDbContext context, int id);

        Task<InventoryReport> DeleteReportAsync(ApplicationDbContext context, int id);

        Task<PaginatedItems<InventoryReport>> GetReportsPageAsync(ApplicationDbContext context, PageOptions pageOptions);

        Task<IEnumerable<InventoryReport>> GetReportsWithActiveSearchForTimeAsync(ApplicationDbContext context, DateTimeOffset time);

        /// <summary>
        /// Updates warnings of specific report
        /// </summary>
        Task UpdateReportWarnings(ApplicationDbContext context, int reportId, IEnumerable<InventoryReportWarning> warnings);

        Task<IEnumerable<InventoryReportWarning>> GetReportWarningsAsync(ApplicationDbContext context, int id);

        Task<IEnumerable<InventoryReportProtocolAdapterConfig>> DeleteReportConfigsAsync(ApplicationDbContext context, IEnumerable<int> configsIds);

        Task<IEnumerable<InventoryDevice>> CreateDevicesAsync(ApplicationDbContext context, IEnumerable<InventoryDevice> model);

        Task<IEnumerable<InventoryDevice>> GetDevicesAsync(ApplicationDbContext context, IEnumerable<int> ids);

        Task<IEnumerable<InventoryDevice>> DeleteDevicesAsync(ApplicationDbContext context, IEnumerable<int> ids);

        Task<PaginatedItems<InventoryDevice>> GetDevicesPageAsync(ApplicationDbContext context, PageOptions pageOptions);

        /// <summary>
        /// Looks devices up by a collection of MAC address strings rather than by database id.
        /// </summary>
        Task<IEnumerable<InventoryDevice>> GetDevicesByMacAdressesAsync(ApplicationDbContext context, IEnumerable<string> macs);

        Task CreateReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<InventoryReportDevice> models);

        Task<IEnumerable<InventoryReportDevice>> GetReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<int> deviceIds);

        /// <summary>
        /// Returns InventoryDevice items rather than the InventoryReportDevice link type used by
        /// the other report-device methods.
        /// </summary>
        Task<IEnumerable<InventoryDevice>> DeleteReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<int> deviceIds);

        Task<PaginatedItems<InventoryReportDevice>> GetReportDevicesPageAsync(ApplicationDbContext context, int reportId, PageOptions pageOptions);

        /// <summary>
        /// Marks only the listed device ids within one report as seen.
        /// MarkReportAllDevicesAsSeenAsync covers every device of that report without an id list.
        /// </summary>
        Task MarkReportDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> ids);

        Task MarkReportAllDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId);

        /// <summary>
        /// Takes a collection of adapter ids, so one call handles a batch of deleted protocol
        /// adapters.
        /// </summary>
        Task CleanupWhenProtocolAdapterDeletedAsync(ApplicationDbContext context, IEnumerable<int> protocolAdapterIds);

        Task RemoveDeviceIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> ids);
    }
}
