using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// Handles network inventory messages from the transaction engine and the reports and devices
    /// they produce.
    /// </summary>
    public interface INetworkInventoryService
    {
        /// <summary>
        /// Handles a network inventory response message received from TxE.
        /// </summary>
        /// <param name="response">The response to the network inventory action.</param>
        /// <param name="paId">The ID of the protocol adapter sending the response.</param>
        void NetworkInventoryResponseReceivedHandler(ActionResponse response, int paId);

        /// <summary>
        /// Handles a network inventory protocol adapter confirmation message received from TxE.
        /// </summary>
        /// <param name="response">The response to the network inventory protocol adapter confirmation action.</param>
        /// <param name="paId">The ID of the protocol adapter.</param>
        void NetworkInventoryPaConfirmationReceivedHandler(ActionResponse response, int paId);

        /// <summary>
        /// Returns the summary of a network inventory search.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task<PaginatedItems<InventorySummary>> GetInventorySummaryAsync(ApplicationDbContext context, int? reportId, PageOptions pageOptions);

        /// <summary>
        /// Returns the overall statistics of all past network inventory searches or of a specific report.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        Task<InventoryStatistics> GetInventoryStatisticsAsync(ApplicationDbContext context, int? reportId = null);

        /// <summary>
        /// Checks the feature toggle to see if the current integration of network inventory in Management Server
        /// is enabled.
        /// </summary>
        /// <param name="dbContext">The EF database context to read from.</param>
        /// <returns><see cref="true"/> if <see cref="FeatureToggle.NetworkInventory"/> is enabled, <see cref="false"/> otherwise.</returns>
        bool IsFeatureToggleEnabledForNetworkInventory(ApplicationDbContext dbContext);

        /// <summary>
        /// Starts a network inventory search based on a network inventory report.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reportId"></param>
        /// <param name="userId">The user starting the search.</param>
        /// <returns><see cref="InventoryStartSearchResult"/> indicating the outcome of the SearchStart request sent to the ProtocolAdapter.</returns>
        Task<InventoryStartSearchResult> StartSearchForReportAsync(ApplicationDbContext context, int reportId, int userId, bool waitStartConfirmation = true);

        /// <summary>
        /// Creates a new inventory report.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        Task<InventoryReport> CreateReportByViewAsync(ApplicationDbContext context, NetworkInventoryReportView view);

        /// <summary>
        /// Reads a specific inventory report.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        Task<InventoryReport> GetReportAsync(ApplicationDbContext context, int id, bool ignoreNotFound = false);

        /// <summary>
        /// Deletes an inventory report.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task DeleteReportAsync(ApplicationDbContext context, int id, bool ignoreNotFound = false);

        /// <summary>
        /// Retrieves a paginated list of inventory reports.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pageOptions"></param>
        /// <returns></returns>
        Task<PaginatedItems<InventoryReport>> GetReportsPageAsync(ApplicationDbContext context, PageOptions pageOptions);

        /// <summary>
        /// Updates the inventory report.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="id"></param>
        /// <param name="patch"></param>
        /// <returns></returns>
        Task<InventoryReport> UpdateReportByViewAsync(ApplicationDbContext dbContext, int id, NetworkInventoryReportView patch, bool ignoreNotFound = false);

        /// <summary>
        /// Retrieves warnings encountered during the last inventory report execution.
        /// </summary>
        /// <param name="reportId">The ID of the report to get warnings for.</param>
        /// <returns>A collection of warnings from the last execution of the inventory report.</returns>
        Task<IEnumerable<InventoryReportWarning>> GetReportWarningsAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Deletes inventory devices from the database.
        /// </summary>
        /// <param name="context">ApplicationDbContext to perform the operation with.</param>
        /// <param name="ids">IDs of the inventory devices to delete.</param>
        /// <param name="ignoreNotFound">Whether to ignore inventory devices that could not be found.</param>
        /// <returns></returns>
        Task DeleteDevicesAsync(ApplicationDbContext context, IEnumerable<int> ids, bool ignoreNotFound = false);

        /// <summary>
        /// Returns a page of inventory devices.
        /// </summary>
        /// <param name="context">ApplicationDbContext to perform the operation with.</param>
        /// <param name="pageOptions">Pagination options.</param>
        /// <returns></returns>
        Task<PaginatedItems<NetworkInventoryDeviceView>> GetDeviceViewsPageAsync(ApplicationDbContext context, PageOptions pageOptions);

        /// <summary>
        /// Updates inventory devices for a specific inventory report.
        /// </summary>
        /// <param name="dbContext">ApplicationDbContext to perform the operation with.</param>
        /// <param name="patches">Representations of the patches to apply.</param>
        /// <param name="ignoreNotFound">Whether to ignore inventory devices that could not be found.</param>
        /// <returns></returns>
        Task UpdateDevicesByViewAsync(ApplicationDbContext dbContext, IEnumerable<NetworkInventoryDeviceView> patches, bool ignoreNotFound = false);

        /// <summary>
        /// Deletes inventory devices for a specific inventory report from the database.
        /// </summary>
        /// <param name="context">ApplicationDbContext to perform the operation with.</param>
        /// <param name="reportId">The report to delete the devices from.</param>
        /// <param name="deviceIds">IDs of the inventory devices to delete.</param>
        /// <param name="ignoreNotFound">Whether to ignore inventory devices that could not be found.</param>
        /// <returns></returns>
        Task DeleteReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<int> deviceIds, bool ignoreNotFound = false);

        /// <summary>
        /// Returns a page of inventory devices for a specific inventory report.
        /// </summary>
        /// <param name="context">ApplicationDbContext to perform the operation with.</param>
        /// <param name="reportId">The report to get the devices of.</param>
        /// <param name="pageOptions">Pagination options.</param>
        /// <returns></returns>
        Task<PaginatedItems<NetworkInventoryDeviceView>> GetReportDeviceViewsPageAsync(ApplicationDbContext context, int reportId, PageOptions pageOptions);

        /// <summary>
        /// Marks inventory devices as 'seen' for a specific inventory report.
        /// </summary>
        /// <param name="dbContext">ApplicationDbContext to perform the operation with.</param>
        /// <param name="reportId">The report whose devices need to be marked.</param>
        /// <param name="ids">IDs of the inventory devices whose devices need to be marked.</param>
        /// <returns></returns>
        Task MarkReportDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> ids);   
        
        /// <summary>
        /// Clean up references to protocol adapters deleted somewhere else
        /// </summary>
        /// <param name="dbContext">The database context</param>
        /// <param name="transaction">An active transaction started by the caller to perform the operations atomically</param>
        /// <param name="protocolAdapterIds">The protocol adapter ids to clean</param>
        /// <returns></returns>
        Task CleanupWhenProtocolAdapterDeletedAsync(ApplicationDbContext dbContext, IDbContextTransactionProxy transaction, IEnumerable<int> protocolAdapterIds);
    }
}
