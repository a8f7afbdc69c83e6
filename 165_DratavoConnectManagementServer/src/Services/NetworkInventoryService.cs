/*
 * Handles network inventory operations: creating, editing and deleting reports, editing and
 * deleting discovered devices, paged and summary reads, and starting searches and handling their
 * results. Messages from protocol adapters go to a NetworkInventorySearchEngine on the thread
 * pool, and reads go straight to the inventory database service. Writes follow a fixed order:
 * patch the tracked entity, validate it, persist it, then write an audit entry that often includes
 * a copy taken before the change. Report edits use PatchProtocolAdapterConfigsByView, which merges
 * the selection views into the report and returns the config ids to delete;
 * ValidateInventoryReport must run after it because it also strips spaces from ranges. The only
 * state held is the injected services in read-only properties.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.MobicontrolIntegration;
using Dratavo.Connect.ProtocolDefinitions.Models;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// A public and internal interface for logic related to Network Inventory reports, discovery work and interfaces
/// </summary>
public class NetworkInventoryService : INetworkInventoryService
{
    /// <summary>
    /// Logger scoped to the declaring type; it is also passed into
    /// NetworkInventorySearchHelper.ValidatePa during report validation.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Upper bound used by ValidateInventoryReport: a 100-character name passes, a 101-character
    /// name throws InvalidArgumentException.
    /// </summary>
    private const int MaxReportNameLength = 100;

    /// <summary>
    /// Constructor
    /// </summary>
    public NetworkInventoryService(
        IBrowserNotificationService browserNotificationService,
        IProtocolAdaptersService protocolAdaptersService,
        ICommunicationService communicationService,
        IDeviceTypesService deviceTypesService,
        IDevicesDatabaseService devicesDatabaseService,
        IProfileAndStateParserService profileAndStateParserService,
        INetworkInventoryDatabaseService networkInventoryDatabaseService,
        IMsDbContextFactory msDbContextFactory,
        IMobiControlClient mobiControlClient,
        ISettingsDatabaseService settingsDatabaseService,
        IAuditLoggingService auditLoggingService,
        ICacheManager cacheManager,
        IActionCreationService actionCreationService,
        IFeatureToggleService featureToggleService)
    {
        ProtocolAdaptersService = protocolAdaptersService;
        NetworkInventoryDatabaseService = networkInventoryDatabaseService;
        AuditLoggingService = auditLoggingService;
        FeatureToggleService = featureToggleService;

        // The search engine is created and owned here and receives most constructor dependencies,
        // including several this class never uses directly; both protocol adapter message handlers
        // and StartSearchForReportAsync route through this single instance.
        SearchEngine = new NetworkInventorySearchEngine(
            protocolAdaptersService, communicationService, networkInventoryDatabaseService,
            msDbContextFactory, deviceTypesService, devicesDatabaseService, profileAndStateParserService,
            browserNotificationService, mobiControlClient, settingsDatabaseService, cacheManager,
            actionCreationService
        );
    }

    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private INetworkInventoryDatabaseService NetworkInventoryDatabaseService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private NetworkInventorySearchEngine SearchEngine { get; }
    private IFeatureToggleService FeatureToggleService { get; }

    /// <summary>
    /// Processes the incoming message from a Protocol Adapter
    /// </summary>
    /// <param name="response"></param>
    /// <param name="paId"></param>
    public void NetworkInventoryResponseReceivedHandler(ActionResponse response, int paId)
    {
        // Fire-and-forget: the task is discarded, so the caller returns at once and any exception
        // thrown by ProcessSearchResult stays inside that task instead of reaching the caller.
        _ = Task.Run(() => SearchEngine.ProcessSearchResult(paId, response));
    }

    /// <summary>
    /// Processes the incoming start search confirmation message from a Protocol Adapter
    /// </summary>
    public void NetworkInventoryPaConfirmationReceivedHandler(ActionResponse response, int paId)
    {
        // Runs as an independent thread-pool task, so this method imposes no ordering between a
        // confirmation and result messages handled by the other handler.
        _ = Task.Run(() => SearchEngine.ProcessPaConfirmationMessage(paId, response));
    }

    /// <inheritdoc />
    public async Task<PaginatedItems<InventorySummary>> GetInventorySummaryAsync(ApplicationDbContext dbContext, int? reportId, PageOptions pageOptions)
    {
        Log.Debug("Retrieving summary of network-inventory devices");
        return await NetworkInventoryDatabaseService.GetInventorySummaryAsync(dbContext, reportId, pageOptions).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<InventoryStatistics> GetInventoryStatisticsAsync(ApplicationDbContext dbContext, int? reportId = null)
    {
        return await NetworkInventoryDatabaseService.GetInventoryStatisticsAsync(dbContext, reportId).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public bool IsFeatureToggleEnabledForNetworkInventory(ApplicationDbContext dbContext)
    {
        // Checks the NetworkInventoryService feature toggle against the given context.
        return FeatureToggleService.TestFeatureEnabled(dbContext, FeatureToggleEnum.NetworkInventoryService);
    }

    /// <inheritdoc />
    public async Task<InventoryStartSearchResult> StartSearchForReportAsync(ApplicationDbContext context, int reportId, int userId, bool waitStartConfirmation = true)
    {
        var startResult = await SearchEngine.StartSearchForReportAsync(context, reportId, userId, waitStartConfirmation).ConfigureAwait(false);
        // An audit entry is written only when the engine reports a start; an unstarted result is
        // still returned so the caller can inspect it.
        if (startResult.IsStarted)
        {
            AuditLoggingService.NetworkInventorySearchStarted(reportId, startResult.ReportName);
        }
        return startResult;
    }

    /// <inheritdoc />
    public async Task<InventoryReport> CreateReportByViewAsync(ApplicationDbContext dbContext, NetworkInventoryReportView view)
    {
        var report = new InventoryReport
        {
            Name = view.Name,
            LastUpdatedTime = DateTimeOffset.UtcNow
        };

        // A new report has no existing configs, so each distinct adapter id in the selection
        // becomes a new config and there is nothing to remove; the removal list is discarded.
        PatchProtocolAdapterConfigsByView(view?.ProtocolAdapterSelection, report, out _);
        // Runs after patching so the adapter selection, with spaces stripped from ranges, is
        // checked before the report is created; invalid name, adapter or range throws
        // InvalidArgumentException.
        ValidateInventoryReport(dbContext, report);
        report = await NetworkInventoryDatabaseService.CreateReportAsync(dbContext, report).ConfigureAwait(false);
        // Uses the entity returned by the database service, so the audit gets the id it assigned.
        AuditLoggingService.NetworkInventoryReportCreated(report.Id, report);
        return report;
    }

    /// <inheritdoc />
    public async Task<InventoryReport> GetReportAsync(ApplicationDbContext dbContext, int id, bool ignoreNotFound = false)
    {
        var result = await NetworkInventoryDatabaseService.GetReportAsync(dbContext, id).ConfigureAwait(false);
        // With ignoreNotFound a missing report yields null rather than an exception.
        if (result == null && !ignoreNotFound)
        {
            throw new EntityNotFoundException(ErrorCode.NetworkInventoryReportNotFound, id);
        }

        return result;
    }

    /// <inheritdoc />
    public async Task DeleteReportAsync(ApplicationDbContext dbContext, int id, bool ignoreNotFound = false)
    {
        // The database service returns the deleted report or null; only a real deletion is
        // audited.
        var result = await NetworkInventoryDatabaseService.DeleteReportAsync(dbContext, id).ConfigureAwait(false);
        if (result != null)
        {
            AuditLoggingService.NetworkInventoryReportDeleted(id, result);
        }
        else if (!ignoreNotFound)
        {
            throw new EntityNotFoundException(ErrorCode.NetworkInventoryReportNotFound, id);
        }
    }

    /// <inheritdoc />
    public async Task<PaginatedItems<InventoryReport>> GetReportsPageAsync(ApplicationDbContext dbContext, PageOptions pageOptions)
    {
        return await NetworkInventoryDatabaseService.GetReportsPageAsync(dbContext, pageOptions).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<InventoryReport> UpdateReportByViewAsync(ApplicationDbContext dbContext, int id, NetworkInventoryReportView patch, bool ignoreNotFound = false)
    {
        // Called without ignoreNotFound, so a missing report already throws inside GetReportAsync.
        var report = await GetReportAsync(dbContext, id).ConfigureAwait(false);
        if (report == null && !ignoreNotFound)
        {
            throw new EntityNotFoundException(ErrorCode.NetworkInventoryReportNotFound, id);
        }

        // Value copy taken before any change so the audit receives the pre-update state alongside
        // the patched report.
        var oldReport = Clone(report);
        // A null name keeps the current one; an empty or whitespace name is applied and then
        // rejected by validation.
        if (patch.Name != null)
            report.Name = patch.Name;

        // LastUpdatedTime moves only when the adapter selection changed; a name-only edit leaves
        // it as is.
        if (PatchProtocolAdapterConfigsByView(patch?.ProtocolAdapterSelection, report, out var configIdsToRemove))
            report.LastUpdatedTime = DateTimeOffset.UtcNow;

        // Throws before any config deletion or SaveChangesAsync call in this method.
        ValidateInventoryReport(dbContext, report);

        // These are ids of existing configs whose adapter was absent from the patch selection.
        if (configIdsToRemove != null && configIdsToRemove.Any())
            await NetworkInventoryDatabaseService.DeleteReportConfigsAsync(dbContext, configIdsToRemove).ConfigureAwait(false);

        // Persists the name and range changes made to the tracked report entity.
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        AuditLoggingService.NetworkInventoryReportUpdated(id, report, oldReport);
        return report;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<InventoryReportWarning>> GetReportWarningsAsync(ApplicationDbContext context, int id)
    {
        return await NetworkInventoryDatabaseService.GetReportWarningsAsync(context, id).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task DeleteDevicesAsync(ApplicationDbContext dbContext, IEnumerable<int> ids, bool ignoreNotFound = false)
    {
        // Materialized once so the input is enumerated a single time; null or empty input returns
        // without touching the database.
        var idList = ids?.ToList();
        if (idList == null || idList.Count == 0)
            return;

        var result = (await NetworkInventoryDatabaseService.DeleteDevicesAsync(dbContext, idList).ConfigureAwait(false))?.ToList();
        if (result?.Count > 0)
        {
            AuditLoggingService.NetworkInventoryDeviceDeleted(result);
        }
        // A count mismatch means some requested ids were not deleted, and the first such id is
        // reported; e.g. ids [4,7,9] with 4 and 9 deleted throws for 7. The audit for the deleted
        // devices has already been written at that point.
        if (idList.Count != (result?.Count ?? 0) && !ignoreNotFound)
        {
            var ids2 = result?.Select(x => x.Id) ?? [];
            throw new EntityNotFoundException(ErrorCode.NetworkInventoryDeviceNotFound, idList.Except(ids2).First());
        }
    }

    /// <inheritdoc />
    public async Task<PaginatedItems<NetworkInventoryDeviceView>> GetDeviceViewsPageAsync(ApplicationDbContext dbContext, PageOptions pageOptions)
    {
        var page = await NetworkInventoryDatabaseService.GetDevicesPageAsync(dbContext, pageOptions).ConfigureAwait(false);
        // TotalCount is taken from the database page unchanged; only the items are converted to
        // views.
        return new PaginatedItems<NetworkInventoryDeviceView>
        {
            Items = DevicesToViews(page.Items),
            TotalCount = page.TotalCount,
        };
    }

    /// <inheritdoc />
    public async Task UpdateDevicesByViewAsync(ApplicationDbContext dbContext, IEnumerable<NetworkInventoryDeviceView> patches, bool ignoreNotFound = false)
    {
        if (patches == null)
            return;
        // Every patch must carry an id; this is checked before the dictionary is built.
        if (patches.Any(x => !x.Id.HasValue))
            throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidDeviceId, nameof(NetworkInventoryDeviceView.Id));

        // ToDictionary throws ArgumentException if two patches share an id.
        var patchesDict = patches.ToDictionary(k => k.Id.Value, v => v);
        var devices = (await NetworkInventoryDatabaseService.GetDevicesAsync(dbContext, patchesDict.Keys).ConfigureAwait(false)).ToList();
        // Copies taken before patching, for the before/after audit entry.
        var oldDevices = devices.Select(Clone).ToList();
        // E.g. patches for ids 3 and 5 where only 3 exists throws for 5 before any device is
        // modified.
        if (patchesDict.Any() && patchesDict.Count() != devices?.Count() && !ignoreNotFound)
        {
            var ids2 = devices?.Select(x => x.Id) ?? [];
            throw new EntityNotFoundException(ErrorCode.NetworkInventoryDeviceNotFound, patchesDict.Keys.Except(ids2).First());
        }

        foreach (var device in devices)
        {
            // Devices were fetched by the dictionary keys, so each one is looked up by its own id.
            var item = patchesDict[device.Id];
            // The four editable fields are replaced outright, so a null in the patch clears the
            // stored value instead of keeping it.
            device.Manufacturer = item.Manufacturer;
            device.Model = item.Model;
            device.Description = item.Description;
            device.DeviceName = item.DeviceName;
            device.LastUpdatedTime = DateTime.UtcNow;
            // A device that fails validation throws before SaveChangesAsync, after earlier devices
            // in the loop have already been changed in memory.
            ValidateInventoryDevice(device);
        }
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        AuditLoggingService.NetworkInventoryDeviceUpdated(devices, oldDevices);
    }

    private IList<NetworkInventoryDeviceView> DevicesToViews(IEnumerable<InventoryDevice> device)
    {
        if (device == null || !device.Any())
            return [];

        // One cache lookup covers all adapter ids on the page; each view then takes its adapter
        // from that collection by id.
        var cachedProtocolAdapters = ProtocolAdaptersService.GetProtocolAdapterCachedCollection(device?.Select(x => x.ProtocolAdapterId));
        return device.Select(x => new NetworkInventoryDeviceView(x, cachedProtocolAdapters[x.ProtocolAdapterId])).ToList();
    }

    /// <inheritdoc />
    public async Task DeleteReportDevicesAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> deviceIds, bool ignoreNotFound = false)
    {
        var deviceIdsList = deviceIds?.ToList();
        if (deviceIdsList == null || deviceIdsList.Count == 0)
            return;

        // The report must exist regardless of ignoreNotFound; that flag only relaxes the
        // per-device check below.
        var report = await NetworkInventoryDatabaseService.GetReportAsync(dbContext, reportId).ConfigureAwait(false);
        if (report == null)
        {
            throw new EntityNotFoundException(ErrorCode.NetworkInventoryReportNotFound, reportId);
        }

        var result = (await NetworkInventoryDatabaseService.DeleteReportDevicesAsync(dbContext, reportId, deviceIdsList).ConfigureAwait(false))?.ToList();
        if (result?.Count > 0)
        {
            // The audit entry receives the report entity together with the removed report devices.
            AuditLoggingService.NetworkInventoryReportDeviceDeleted(report, result);
        }
        // Same rule as DeleteDevicesAsync: the first requested id missing from the deleted set is
        // reported unless ignoreNotFound is set.
        if (deviceIdsList.Count != (result?.Count ?? 0) && !ignoreNotFound)
        {
            var ids2 = result?.Select(x => x.Id) ?? [];
            throw new EntityNotFoundException(ErrorCode.NetworkInventoryDeviceNotFound, deviceIdsList.Except(ids2).First());
        }
    }

    /// <inheritdoc />
    public async Task<PaginatedItems<NetworkInventoryDeviceView>> GetReportDeviceViewsPageAsync(ApplicationDbContext dbContext, int reportId, PageOptions pageOptions)
    {
        var page = await NetworkInventoryDatabaseService.GetReportDevicesPageAsync(dbContext, reportId, pageOptions).ConfigureAwait(false);
        return new PaginatedItems<NetworkInventoryDeviceView>
        {
            Items = ReportDevicesToViews(page.Items),
            TotalCount = page.TotalCount,
        };
    }

    /// <inheritdoc />
    public async Task MarkReportDevicesAsSeenAsync(ApplicationDbContext dbContext, int reportId, IEnumerable<int> ids)
    {
        // Ids are passed through as given, with no null or empty check here.
        await NetworkInventoryDatabaseService.MarkReportDevicesAsSeenAsync(dbContext, reportId, ids).ConfigureAwait(false);
    }

    private IList<NetworkInventoryDeviceView> ReportDevicesToViews(IEnumerable<InventoryReportDevice> reportDevices)
    {
        if (reportDevices == null || !reportDevices.Any())
            return [];

        // The adapter id is reached through InventoryDevice with a null-conditional, so a report
        // device without a loaded device yields a null key.
        var cachedProtocolAdapters = ProtocolAdaptersService.GetProtocolAdapterCachedCollection(reportDevices?.Select(x => x.InventoryDevice?.ProtocolAdapterId));
        return reportDevices.Select(x => new NetworkInventoryDeviceView(x, cachedProtocolAdapters[x.InventoryDevice?.ProtocolAdapterId])).ToList();
    }

    /// <inheritdoc />
    public async Task CleanupWhenProtocolAdapterDeletedAsync(ApplicationDbContext dbContext, IDbContextTransactionProxy transaction, IEnumerable<int> protocolAdapterIds)
    {
        await NetworkInventoryDatabaseService.CleanupWhenProtocolAdapterDeletedAsync(dbContext, protocolAdapterIds).ConfigureAwait(false);
    }

    /// <summary>
    /// Limits: Model, Manufacturer and DeviceName at most 256 characters, Description at most 1024;
    /// null values pass.
    /// </summary>
    private void ValidateInventoryDevice(InventoryDevice device)
    {
        if (device.Model?.Length > 256)
            throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidModelLength, nameof(device.Model));
        if (device.Manufacturer?.Length > 256)
            throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidManufacturerLength, nameof(device.Manufacturer));
        if (device.Description?.Length > 1024)
            throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidDescriptionLength, nameof(device.Description));
        if (device.DeviceName?.Length > 256)
            throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidDeviceNameLength, nameof(device.DeviceName));
    }

    private void ValidateInventoryReport(ApplicationDbContext context, InventoryReport report)
    {
        // The name must contain a non-whitespace character and be at most MaxReportNameLength
        // characters long.
        if (string.IsNullOrWhiteSpace(report.Name) || report.Name.Length > MaxReportNameLength)
        {
            throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidReportName, nameof(report.Name));
        }

        foreach (var item in report.ProtocolAdapterSelection)
        {
            // Throws for an adapter that fails validation; the out values are not needed here.
            NetworkInventorySearchHelper.ValidatePa(context, ProtocolAdaptersService, item.ProtocolAdapterId, Log,
                out _, out _, throwIfInvalid: true);

            if (item.Range != null)
            {
                // Strips every space and writes the result back to the config, so the stored range
                // is normalized, e.g. "a - b" becomes "a-b".
                item.Range = item.Range.Replace(" ", "");
            }
            // Null ranges are passed on as well; ValidatePaRange decides whether they are
            // acceptable and throws otherwise.
            NetworkInventorySearchHelper.ValidatePaRange(item.Range, out _, throwIfError: true);
        }
    }

    #region Patching and cloning entities

    /// <summary>
    /// Merges patch data into report entity.
    /// </summary>
    /// <param name="views">New data to be applied</param>
    /// <param name="report">Report to update</param>
    /// <param name="configIdsToRemove">On successful method execution contains ids of ProtocolAdapterConfig which are to be removed from the database</param>
    /// <returns>Is the report changed</returns>
    /// <exception cref="InvalidArgumentException"></exception>
    private static bool PatchProtocolAdapterConfigsByView(IEnumerable<InventoryReportProtocolAdapterConfigView> views, InventoryReport report, out IEnumerable<int> configIdsToRemove)
    {
        var changed = false;
        configIdsToRemove = null;
        // A null selection leaves the report untouched: it returns false and leaves
        // configIdsToRemove null.
        if (views == null)
            return changed;
        // All ids are checked before anything is mutated, so a bad entry leaves the report
        // unchanged.
        if (views.Any(x => !x.ProtocolAdapterId.HasValue))
            throw new InvalidArgumentException(ErrorCode.NetworkInventoryReportInvalidProtocolAdapterId, nameof(InventoryReportProtocolAdapterConfigView.ProtocolAdapterId));

        report.ProtocolAdapterSelection ??= [];
        var adapters = report.ProtocolAdapterSelection;
        // Keyed by config Id and built before the loop, so it holds only the configs that existed
        // beforehand; matched entries are removed, and whatever remains had no matching view.
        var adaptersDict = adapters.ToDictionary(x => x.Id);
        // process each data entry
        foreach (var view in views)
        {
            // update existing / create new
            var paId = view.ProtocolAdapterId.Value;
            // Views are matched to configs by protocol adapter id, not by config id.
            var config = adapters.FirstOrDefault(x => x.ProtocolAdapterId == paId);
            if (config == null)
            {
                changed = true;
                config = new InventoryReportProtocolAdapterConfig
                {
                    InventoryReport = report,
                    ProtocolAdapterId = paId
                };
                adapters.Add(config);
            }
            else
            {
                // Matched configs are kept, so they are removed from the deletion candidates.
                adaptersDict.Remove(config.Id);
            }
            // Plain string comparison: an identical range leaves the changed flag as it is.
            if (config.Range != view.Range)
            {
                changed = true;
                config.Range = view.Range;
            }
        }

        // process entries that were not provided -> delete
        if (adaptersDict.Any())
        {
            // E.g. existing configs for adapters 1 and 2 with views for 2 and 3: adapter 3 gets a
            // new config, adapter 1's config is removed here, and its config id is returned for
            // deletion.
            changed = true;
            foreach (var item in adaptersDict)
            {
                report.ProtocolAdapterSelection.Remove(item.Value);
            }
            // Returned as the dictionary's key collection; the caller uses it to delete the stored
            // configs.
            configIdsToRemove = adaptersDict.Keys;
        }

        return changed;
    }

    // For creation of data entries to compare before/after a change and for audit purposes
    private static InventoryReport Clone(InventoryReport r) => new()
    {
        Id = r.Id,
        Name = r.Name,
        ProtocolAdapterSelection = r.ProtocolAdapterSelection?.Select(x => new InventoryReportProtocolAdapterConfig
        {
            Id = x.Id,
            InventoryReportId = x.InventoryReportId,
            ProtocolAdapterId = x.ProtocolAdapterId,
            Range = x.Range
        }).ToList(),
        Warnings = r.Warnings?.Select(x => new InventoryReportWarning
        {
            Id = x.Id,
            InventoryReportId = x.InventoryReportId,
            ProtocolAdapterId = x.ProtocolAdapterId,
            ErrorCode = x.ErrorCode
        }).ToList(),
        PreviousSearchStartedAt = r.PreviousSearchStartedAt,
        PreviousSearchFinishedAt = r.PreviousSearchFinishedAt,
        LastSearchStartedAt = r.LastSearchStartedAt,
        LastSearchFinishedAt = r.LastSearchFinishedAt,
        LastUpdatedTime = r.LastUpdatedTime,
    };
    // For creation of data entries to compare before/after a change and for audit purposes
    private static InventoryDevice Clone(InventoryDevice d) => new()
    {
        Id = d.Id,
        Ip = d.Ip,
        MacAddress = d.MacAddress,
        Manufacturer = d.Manufacturer,
        HostName = d.HostName,
        DeviceName = d.DeviceName,
        Model = d.Model,
        Description = d.Description,
        ProtocolAdapterId = d.ProtocolAdapterId,
        DeviceId = d.DeviceId,
        ManagedIn = d.ManagedIn,
        LastUpdatedTime = d.LastUpdatedTime,
        FirstTimeAtThisIP = d.FirstTimeAtThisIP,
        LastSeenTime = d.LastSeenTime,
        FirstSeenTime = d.FirstSeenTime
    };
    #endregion
}
