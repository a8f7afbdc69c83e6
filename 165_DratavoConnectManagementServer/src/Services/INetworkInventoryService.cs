using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for network inventory reports: starting searches, handling adapter responses, reading
/// summaries and statistics, and editing reports and their devices.
/// </summary>
public interface INetworkInventoryService
{
    /// <summary>
    /// Handles a network inventory response received from a protocol adapter. For responses with STREAMING_RESPONSE_STATUS_MORE_RESULTS_PENDING, raises a new search call to receive results in pages. For responses with Finish status records the data and updates the report status.
    /// </summary>
    /// <param name="response">The response to be processed.</param>
    /// <param name="paId">Protocol Adapter Id</param>
    void NetworkInventoryResponseReceivedHandler(ActionResponse response, int paId);

    /// <summary>
    /// Handles the protocol adapter's confirmation regarding receipt of the manager's command to refresh the network inventory report.
    /// </summary>
    /// <param name="response">The response to be processed.</param>
    /// <param name="paId">Protocol Adapter Id</param>
    void NetworkInventoryPaConfirmationReceivedHandler(ActionResponse response, int paId);

    /// <summary>
    /// Provides summary aggregations for network-inventory reports filtered by platform vendor, producing counts of devices running the latest platform version. Optionally scopes results to a specific report and supports paging.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="reportId">Optional report id to scope results; when null, results span all network-inventory reports.</param>
    /// <param name="pageOptions">Paging options used to apply Skip and Take to the summary results.</param>
    /// <returns>A paginated collection of inventory summaries containing per-platform counts of latest-version devices and the total count of all relevant devices.</returns>
    Task<PaginatedItems<InventorySummary>> GetInventorySummaryAsync(ApplicationDbContext context, int? reportId, PageOptions pageOptions);

    /// <summary>
    /// Retrieves aggregated device counts and provisioning alerts for a specified network-inventory report. When <paramref name="reportId"/> is null, the latest report is used. Counts include latest-version devices and devices with specific provisioning state alerts.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="reportId">Optional id of the report to query; null selects the latest report.</param>
    /// <returns>Aggregated statistics where total, latestInventoryVersion, unknownProvisioningState and incompleteProvisioningState indicate device placement across latest/other states; provisioningAlerts indicates whether provisioning issues require attention.</returns>
    Task<InventoryStatistics> GetInventoryStatisticsAsync(ApplicationDbContext context, int? reportId = null);

    /// <summary>
    /// Indicates whether the server-side network inventory feature is enabled in system settings and whether Android Enterprise (AE) is enabled and non-deprecated.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <returns>True when the server-side network inventory feature is enabled (from system settings) and Android Enterprise is enabled and non-deprecated; otherwise false.</returns>
    bool IsFeatureToggleEnabledForNetworkInventory(ApplicationDbContext dbContext);

    /// <summary>
    /// Starts a search (scan) for network inventory data for a specified report and optionally waits for the protocol adapter's confirmation that it received the execution command.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="reportId">Existing Network Inventory Report id for which to start search.</param>
    /// <param name="userId">Logged-in user id initiating the action.</param>
    /// <param name="waitStartConfirmation">If true, the endpoint will wait for the platform adapter to confirm it accepted the execution command. Otherwise, the confirmation is optional (best effort), ensure that other part of system will reset report search status well in time when the PA never received the execution command.</param>
    /// <returns>The result of the initiated scan with platform adapter's status code and optional confirmation.</returns>
    Task<InventoryStartSearchResult> StartSearchForReportAsync(ApplicationDbContext context, int reportId, int userId, bool waitStartConfirmation = true);

    /// <summary>
    /// Creates a new inventory report from a network-inventory view, validates identifier constraints, and persists the report and its associated worlds.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="view">The network inventory report view used to build the report.</param>
    /// <returns>The constructed and saved <see cref="InventoryReport"/> reflecting the provided view and persisted identifiers.</returns>
    Task<InventoryReport> CreateReportByViewAsync(ApplicationDbContext context, NetworkInventoryReportView view);

    /// <summary>
    /// Retrieves an inventory report by its id.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="id">The identifier of the inventory report to retrieve.</param>
    /// <param name="ignoreNotFound">If true, returns null when the report is not found; if false, throws when the report is not found.</param>
    Task<InventoryReport?> GetReportAsync(ApplicationDbContext context, int id, bool ignoreNotFound = false);

    /// <summary>
    /// Deletes an inventory report by its id and removes its associated worlds and devices.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="id">Identifier of the inventory report to delete.</param>
    /// <param name="ignoreNotFound">When true, do not throw if the report is not found.</param>
    Task DeleteReportAsync(ApplicationDbContext context, int id, bool ignoreNotFound = false);

    /// <summary>
    /// Retrieves a paginated list of inventory reports. Gracefully handles fallback for the protocol adapter unique identifier by looking up the corresponding protocol adapter's current <see cref="ProtocolAdapter.InternalId"/>.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="pageOptions">Pagination options.</param>
    /// <returns>A paginated list of inventory reports.</returns>
    Task<PaginatedItems<InventoryReport>> GetReportsPageAsync(ApplicationDbContext context, PageOptions pageOptions);

    /// <summary>
    /// Updates an existing inventory report using the provided view. Applies only properties flagged for update in the patch and logs changes.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="id">Id of the report to update.</param>
    /// <param name="patch">View containing the properties and flags for updating the report.</param>
    /// <param name="ignoreNotFound">When false, an exception is thrown if the report is not found; when true, returns null if the report is not found.</param>
    /// <returns>The updated inventory report, or null when the report is not found and <paramref name="ignoreNotFound"/> is true.</returns>
    Task<InventoryReport?> UpdateReportByViewAsync(ApplicationDbContext dbContext, int id, NetworkInventoryReportView patch, bool ignoreNotFound = false);

    /// <summary>
    /// Retrieves inventory report warnings for the specified report identifier.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="id">Identifier of the inventory report.</param>
    /// <returns>A task that resolves to a sequence of inventory report warnings for the specified report.</returns>
    Task<IEnumerable<InventoryReportWarning>> GetReportWarningsAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Removes network-inventory device records matching the specified identifiers.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="ids">Ids of the devices to delete.</param>
    /// <param name="ignoreNotFound">If true, missing devices are ignored; otherwise a <see cref="KeyNotFoundException"/> is thrown when one or more devices are not found.</param>
    Task DeleteDevicesAsync(ApplicationDbContext context, IEnumerable<int> ids, bool ignoreNotFound = false);

    /// <summary>
    /// Returns a paginated list of inventory device views ordered by Id.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="pageOptions">Pagination options specifying Skip and Take.</param>
    /// <returns>A task that resolves to a paginated collection of <see cref="NetworkInventoryDeviceView"/> representing the network-inventory devices.</returns>
    Task<PaginatedItems<NetworkInventoryDeviceView>> GetDeviceViewsPageAsync(ApplicationDbContext context, PageOptions pageOptions);

    /// <summary>
    /// Updates network-inventory device records in the current database using the provided patch views.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="patches">Patch views containing the properties to apply; each view must include a positive Id.</param>
    /// <param name="ignoreNotFound">If true, patches for devices that do not exist are ignored; if false, a KeyNotFoundException.</param>
    Task UpdateDevicesByViewAsync(ApplicationDbContext dbContext, IEnumerable<NetworkInventoryDeviceView> patches, bool ignoreNotFound = false);

    /// <summary>
    /// Removes network-inventory devices specified by id from the given report in the current connection, using a transaction-capable writable connection.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="reportId">The identifier of the inventory report to update.</param>
    /// <param name="deviceIds">The collection of network inventory device identifiers to remove from the report.</param>
    /// <param name="ignoreNotFound">
    /// If false, throws KeyNotFoundException when any of the supplied device ids are not found; if true, missing devices are ignored.
    /// </param>
    Task DeleteReportDevicesAsync(ApplicationDbContext context, int reportId, IEnumerable<int> deviceIds, bool ignoreNotFound = false);

    /// <summary>
    /// Retrieves a paginated page of network inventory device views for the specified report ordered by device Id.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="reportId">Identifier of the inventory report whose devices should be returned.</param>
    /// <param name="pageOptions">Pagination options specifying Skip and Take.</param>
    /// <returns>A task resolving to a PaginatedItems containing NetworkInventoryDeviceView objects ordered by Id.</returns>
    Task<PaginatedItems<NetworkInventoryDeviceView>> GetReportDeviceViewsPageAsync(ApplicationDbContext context, int reportId, PageOptions pageOptions);

    /// <summary>
    /// Marks network-inventory report devices as seen and advances the report to the next status state.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="reportId">Identifier of the report to update.</param>
    /// <param name="ids">Collection of device identifiers to mark as seen.</param>
    Task MarkReportDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> ids);

    /// <summary>
    /// Cleans up network inventory records tied to the specified protocol adapters when they are deleted during cluster or protocol-adapter cleanup.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="transaction">The database transaction wrapper to use for writes.</param>
    /// <param name="protocolAdapterIds">Collection of protocol adapter identifiers whose network inventory data should be removed.</param>
    Task CleanupWhenProtocolAdapterDeletedAsync(ApplicationDbContext dbContext, IDbContextTransactionProxy transaction, IEnumerable<int> protocolAdapterIds);
}
