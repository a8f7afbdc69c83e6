/*
 * Runs network inventory searches for reports: it sends start actions to protocol adapters through
 * the transaction engine, tracks each adapter's progress, and stores the discovered devices when
 * the search ends. StartSearchForReportAsync registers a search under its report id and under each
 * adapter it started, sends one start action per valid adapter and arms a one-shot timeout timer,
 * then may wait for start confirmations. ProcessPaConfirmationMessage and ProcessSearchResult
 * update per-adapter states as replies arrive. Either the last result or the timer then runs
 * ProcessSearchFinishedOrFailed, which writes devices, report links and warnings in one
 * transaction, clears the tracking and notifies the browser. All tracking state is shared and is
 * only read or changed while the single semaphore is held.
 */
using System.Buffers;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices.Marshalling;
using System.Security.Cryptography;
using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.MobicontrolIntegration;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using ILogger = Serilog.ILogger;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service for Network Inventory Search.
/// PA = Protocol Adapter.
/// </summary>
public class NetworkInventorySearchEngine
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);
    /// <summary>
    /// Upper bound, in milliseconds, on how long a caller of StartSearchForReportAsync waits for
    /// adapters to confirm the start; after that it gets an unconfirmed result.
    /// </summary>
    private const int ConfirmationTimeoutMSec = 62000;

    /// <summary>
    /// Single-entry gate taken with LockAsync around every read or write of the two dictionaries
    /// and of the mutable fields of each InventoryReportSearch. Confirmation and result handlers
    /// arrive on other calls, so without it they could see a half-built search.
    /// </summary>
    private readonly SemaphoreSlim locker = new SemaphoreSlim(1, 1);
    /// <summary>
    /// At most one active search per report; Add at registration throws if an entry is left behind,
    /// which is why stale entries are cleaned before a new search is added.
    /// </summary>
    private readonly Dictionary<int, InventoryReportSearch> activeSearchesByReportId = new Dictionary<int, InventoryReportSearch>();
    /// <summary>
    /// Maps each adapter currently scanning to the search that owns it. The ContainsKey check
    /// during start uses it to keep an adapter in one search at a time, and incoming replies are
    /// routed to their search through it.
    /// </summary>
    private readonly Dictionary<int, InventoryReportSearch> activeSearchesByPaId = new Dictionary<int, InventoryReportSearch>();

    private INetworkInventoryDatabaseService NetworkInventoryDatabaseService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private ICommunicationService CommunicationService { get; }
    private IMsDbContextFactory MsDbContextFactory { get; }
    private IDeviceTypesService DeviceTypesService { get; }
    private IDevicesDatabaseService DevicesDatabaseService { get; }
    private IProfileAndStateParserService ProfileAndStateParserService { get; }
    private IBrowserNotificationService BrowserNotificationService { get; }
    private IMobiControlClient MobiControlClient { get; }
    private ISettingsDatabaseService SettingsDatabaseService { get; }
    private ICacheManager CacheManager { get; }
    private IActionCreationService ActionCreationService { get; }

    public NetworkInventorySearchEngine(
        IProtocolAdaptersService protocolAdaptersService,
        ICommunicationService communicationService,
        INetworkInventoryDatabaseService networkInventoryDatabaseService,
        IMsDbContextFactory msDbContextFactory,
        IDeviceTypesService deviceTypesService,
        IDevicesDatabaseService devicesDatabaseService,
        IProfileAndStateParserService profileAndStateParserService,
        IBrowserNotificationService browserNotificationService,
        IMobiControlClient mobiControlClient,
        ISettingsDatabaseService settingsDatabaseService,
        ICacheManager cacheManager,
        IActionCreationService actionCreationService)
    {
        ProtocolAdaptersService = protocolAdaptersService;
        NetworkInventoryDatabaseService = networkInventoryDatabaseService;
        CommunicationService = communicationService;
        MsDbContextFactory = msDbContextFactory;
        DeviceTypesService = deviceTypesService;
        DevicesDatabaseService = devicesDatabaseService;
        ProfileAndStateParserService = profileAndStateParserService;
        BrowserNotificationService = browserNotificationService;
        MobiControlClient = mobiControlClient;
        SettingsDatabaseService = settingsDatabaseService;
        CacheManager = cacheManager;
        ActionCreationService = actionCreationService;
    }

    /// <summary>
    /// Start network inventory search for one report.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="reportId">Report Id.</param>
    /// <param name="userId">User who's starting the search.</param>
    /// <param name="waitStartConfirmation">Do this command expects for confirmation from all PA that search has been started.</param>
    /// <returns>Search result.</returns>
    public async Task<InventoryStartSearchResult> StartSearchForReportAsync(ApplicationDbContext context, int reportId, int userId, bool waitStartConfirmation)
    {
        bool isAnyPaStarted = false;
        InventoryReportSearch search;
        string reportName;
        int longestPaDuration;
        DateTimeOffset startTime;
        // The lock is held until all start messages are sent and the timer is armed, so a fast
        // confirmation from an adapter waits here and never sees a partially populated PaStates.
        using (await locker.LockAsync().ConfigureAwait(false))
        {
            // 1. Check if report exists.
            InventoryReport? report = await NetworkInventoryDatabaseService.GetReportAsync(context, reportId).ConfigureAwait(false);

            if (report == null)
            {
                // A missing report is reported as an exception, not as a result object.
                throw new EntityNotFoundException(ErrorCode.NetworkInventoryReportNotFound, nameof(reportId));
            }

            // A search for the same report is still running only while the current time is before
            // its estimated finish; past that point the entry is treated as stale.
            if (this.activeSearchesByReportId.TryGetValue(reportId, out InventoryReportSearch? existedSearch))
            {
                if (DateTimeOffset.UtcNow < existedSearch.FinishAtEstimated)
                {
                    return this.BuildSearchInProgressReponse(reportId, existedSearch);
                }

                // Drops the stale entry (disposing its timer and releasing its adapters) so the
                // Add below does not fail on a duplicate report id.
                this.CleanSearchTracking(reportId);
            }

            reportName = report.Name;

            // 2. Check that good range and PA are defined.
            search = new InventoryReportSearch
            {
                ReportId = report.Id,
                SearchId = Guid.NewGuid().ToString("N"),
                StartedByUserId = userId,
                PaStates = new Dictionary<int, InventoryReportSearchPaInfo>(),
                IsUserWaitStartConfirmation = waitStartConfirmation,
                StartConfirmationLocker = waitStartConfirmation ? new SemaphoreSlim(0, 1) : null,
            };

            this.activeSearchesByReportId.Add(reportId, search);
            longestPaDuration = 0;

            foreach (InventoryReportProtocolAdapterConfig pa in report.ProtocolAdapterSelection)
            {
                int paId = pa.ProtocolAdapterId;
                // The state set here is always overwritten below: StartMessageSent for a started
                // adapter, or NotAvailable or Busy otherwise.
                InventoryReportSearchPaInfo paSearchInfo = new InventoryReportSearchPaInfo { PaId = paId, PaDuration = 0, Range = pa.Range };

                bool isPaValid = false;
                InventoryReportSearchPaStates searchErrorState = InventoryReportSearchPaStates.NotAvailable;
                // An adapter is started only if it and its protocol definition validate and its
                // range yields a host count; either failure leaves the state NotAvailable.
                if (NetworkInventorySearchHelper.ValidatePa(context, this.ProtocolAdaptersService, paId, Log, out ProtocolAdapter? adapter, out ProtocolDefinition? protocolDefinition, false)
                    && NetworkInventorySearchHelper.ValidatePaRange(pa.Range, out int hostCount, false))
                {
                    paSearchInfo.PaInternalId = adapter.InternalId;
                    paSearchInfo.Protocol2PaInternalId = protocolDefinition.InternalId;
                    // The host count from the range drives the estimate; see
                    // EstimatePaSearchDuration for a worked value.
                    paSearchInfo.PaDuration = EstimatePaSearchDuration(hostCount);
                    paSearchInfo.State = InventoryReportSearchPaStates.StartMessageSent;

                    Log.Debug("Estimate search duration for PA {PaName} is {PaDuration}ms", adapter.Name, paSearchInfo.PaDuration);

                    // The longest estimate is taken before the busy check, so an adapter already
                    // busy in another search still lengthens this search's timeout.
                    if (paSearchInfo.PaDuration > longestPaDuration)
                    {
                        longestPaDuration = paSearchInfo.PaDuration;
                    }

                    // An adapter already registered in another active search is not sent a second
                    // start; it is marked Busy and no confirmation or result from it is expected
                    // for this search.
                    if (!this.activeSearchesByPaId.ContainsKey(paId))
                    {
                        isPaValid = true;
                        isAnyPaStarted = true;

                        // Register PA in the active searches.
                        this.activeSearchesByPaId.Add(paId, search);

                        // Send the messsage to the PA.
                        await this.InitiateSendingMessageToTransactionEngineAsync(paSearchInfo.PaInternalId, paSearchInfo.Protocol2PaInternalId, paSearchInfo.PaDuration, pa.Range);
                    }
                    else
                    {
                        searchErrorState = InventoryReportSearchPaStates.Busy;
                    }
                }

                // Invalid or busy adapters still get an entry in PaStates so they show up as
                // warnings in the result and in the saved report.
                if (!isPaValid)
                {
                    paSearchInfo.State = searchErrorState;
                }

                search.PaStates.Add(paId, paSearchInfo);
            }

            // The network timeout is added again on top of the longest adapter estimate; for
            // example an estimate of 19,000 ms with a 5,000 ms network timeout gives a 24,000 ms
            // search window.
            int durationMSec = longestPaDuration + MSParameterInfo.NetworkInventoryPingNetworkTimeout;
            Log.Debug("Estimate total search duration is {DurationMSec}ms", durationMSec);

            startTime = DateTimeOffset.UtcNow;
            search.StartedAt = startTime;
            search.FinishAtEstimated = startTime.AddMilliseconds(durationMSec);
            // One-shot timer (period Timeout.Infinite) that passes the boxed report id to
            // ProcessSearchTimeout when the window ends; CleanSearchTracking disposes it if the
            // search finishes first.
            search.TimeoutTimer = new Timer(this.ProcessSearchTimeout, search.ReportId, durationMSec, Timeout.Infinite);
        }

        // When no adapter was started no confirmation can arrive, so waiting would only burn the
        // full confirmation timeout.
        waitStartConfirmation = waitStartConfirmation && isAnyPaStarted;

        return await this.WaitPAsStartSearchConfirmationAsync(search, reportName, longestPaDuration + MSParameterInfo.NetworkInventoryPingNetworkTimeout, startTime, waitStartConfirmation).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs outside the main lock while waiting, then re-takes the lock to read the adapter states
    /// and build the caller's result.
    /// </summary>
    private async Task<InventoryStartSearchResult> WaitPAsStartSearchConfirmationAsync(InventoryReportSearch search, string reportName, int durationMSec, DateTimeOffset startTime, bool waitStartConfirmation)
    {
        bool isStartConfirmed = false;
        if (waitStartConfirmation && search.StartConfirmationLocker != null)
        {
            // Returns true if ProcessPaConfirmationMessage released the semaphore within the
            // timeout, false if the wait timed out.
            bool isEnteredLock = await search.StartConfirmationLocker.WaitAsync(ConfirmationTimeoutMSec)
                .ConfigureAwait(false);

            // Reports the time left rather than the full window: with 40,000 ms planned and 3,500
            // ms spent waiting, 36,500 ms remain; a result at or below zero is clamped to 1 ms so
            // a running search never reports zero.
            durationMSec = durationMSec - (int)(DateTimeOffset.UtcNow - startTime).TotalMilliseconds;
            if (durationMSec <= 0)
            {
                durationMSec = 1;
            }

            isStartConfirmed = isEnteredLock;
        }

        using (await this.locker.LockAsync().ConfigureAwait(false))
        {
            // Rounds up to whole seconds, so 36,500 ms becomes 37 and 1 ms becomes 1.
            int durationSeconds = (int)Math.Ceiling(durationMSec / 1000.0);
            bool isStarted = true;
            (bool isAllPasStarted, bool isAnyPaFailedToStart) = CheckConfirmationResults(search);
            // Since the two flags are combined with OR, the search is reported as not started and
            // its tracking removed when any adapter is Busy or when no adapter is Started or still
            // awaiting confirmation.
            if (isAllPasStarted || isAnyPaFailedToStart)
            {
                isStarted = false;
                durationSeconds = 0;
                // Removing the tracking here also disposes the timeout timer, so no finish
                // processing or notification follows for this search.
                this.CleanSearchTracking(search.ReportId);
            }

            return new InventoryStartSearchResult
            {
                ReportName = reportName,
                DurationSeconds = durationSeconds,
                IsStartConfirmed = isStartConfirmed,
                IsStarted = isStarted,
                ProtocolAdaptersWarnings = SearchPaStatesToWarnings(search)
            };
        }
    }

    /// <summary>
    /// Reply for a report whose search is still running: nothing is started and only adapters not
    /// yet in a final state are listed, each with the in-progress error code.
    /// </summary>
    private InventoryStartSearchResult BuildSearchInProgressReponse(int reportId, InventoryReportSearch? existedSearch)
    {
        IEnumerable<InventoryReportWarning>? warnings = null;
        if (existedSearch?.PaStates != null && existedSearch.PaStates.Any())
        {
            warnings = existedSearch.PaStates.Values
                .Where(x => !x.IsFinalState)
                .Select(x => new InventoryReportWarning
                {
                    InventoryReportId = reportId,
                    ProtocolAdapterId = x.PaId,
                    ErrorCode = (int)ErrorCode.NetworkInventoryProtocolAdapterSearchInProgress,
                })
                .ToList();
        }

        return new InventoryStartSearchResult
        {
            DurationSeconds = 0,
            IsStartConfirmed = false,
            IsStarted = false,
            ProtocolAdaptersWarnings = warnings,
        };
    }

    /// <summary>
    /// Handles an adapter's reply to the start action and, once no adapter is left in
    /// StartMessageSent, runs the confirmation step exactly once per search.
    /// </summary>
    public async Task ProcessPaConfirmationMessage(int paId, ActionResponse response)
    {
        bool isCriticalProblem = false;
        bool startConfirmationLogic = false;

        InventoryReportSearch? search = null;
        using (await this.locker.LockAsync().ConfigureAwait(false))
        {
            // Replies from adapters not tracked by any active search, or not part of that search's
            // PaStates, are ignored.
            if (this.activeSearchesByPaId.TryGetValue(paId, out search)
                && search.PaStates.TryGetValue(paId, out InventoryReportSearchPaInfo? paInfo))
            {
                if (response.Success)
                {
                    paInfo.State = InventoryReportSearchPaStates.Started;
                }
                else
                if (!response.Success && response.Message == NetworkInventoryConstants.PaIsBusyErrorMessage && response.ErrorCode == 9)
                {
                    // Only a failed reply carrying both the busy message constant and error code 9
                    // counts as Busy; any other failure makes the adapter NotAvailable.
                    paInfo.State = InventoryReportSearchPaStates.Busy;
                }
                else
                {
                    paInfo.State = InventoryReportSearchPaStates.NotAvailable;
                }

                Log.Debug("Processing PA confirmation message success={ResponseSuccess} PA id {PaId}, state: {InventoryReportSearchPaStates}", response.Success, paId, paInfo.State);

                // Any Busy adapter, including one marked Busy when the search was started, makes
                // the confirmation step end the search.
                isCriticalProblem = search.PaStates.Values.Any(x => x.State == InventoryReportSearchPaStates.Busy);

                // The flag makes this branch fire for only one reply, even if more replies arrive
                // after all adapters have left StartMessageSent.
                if (!search.PaStates.Values.Any(x => x.State == InventoryReportSearchPaStates.StartMessageSent) && !search.IsConfirmationLogicStarted)
                {
                    search.IsConfirmationLogicStarted = true;
                    startConfirmationLogic = true;
                }
            }
        }

        // The follow-up runs outside the lock because ProcessSearchFinishedOrFailed takes the same
        // lock itself.
        if (startConfirmationLogic && search != null)
        {
            try
            {
                if (isCriticalProblem)
                {
                    await this.ProcessSearchConfirmedNotStarted(search.ReportId).ConfigureAwait(false);
                }
                else
                {
                    await this.ProcessSearchConfirmedStarted(search.ReportId).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so the release below still runs and a waiting
                // starter is not left blocked until its timeout.
                Log.Error(ex, nameof(this.ProcessPaConfirmationMessage));
            }

            if (search.IsUserWaitStartConfirmation && search.StartConfirmationLocker != null)
            {
                // Released after the confirmation step, so the waiter in
                // WaitPAsStartSearchConfirmationAsync sees states and tracking as that step left
                // them.
                search.StartConfirmationLocker.Release();
            }
        }
    }

    /// <summary>
    /// Stores one adapter's scan result on its search and triggers finish processing when every
    /// adapter of the search is in a final state.
    /// </summary>
    public async Task ProcessSearchResult(int paId, ActionResponse response)
    {
        // Deserialized before taking the lock so parsing does not block other handlers; the
        // message is parsed whether or not the response reports success.
        NetworkScanResultContainer? networkScanResultsContainer = JsonSerializer.Deserialize<NetworkScanResultContainer>(
            response.Message,
            JsonSerializerUtilities.DefaultOptions);
        if (networkScanResultsContainer == null)
        {
            Log.Error("OnSearchResult: Cannot deserialize network device list from action response message: {ResponseMessage}", response.Message);
            return;
        }

        InventoryReportSearch? search = null;
        bool isSearchFinished = false;
        using (await this.locker.LockAsync().ConfigureAwait(false))
        {
            // Results for adapters no longer tracked, for example after the search already
            // finished on timeout, are dropped.
            if (this.activeSearchesByPaId.TryGetValue(paId, out search))
            {
                if (search.PaStates.TryGetValue(paId, out InventoryReportSearchPaInfo? paInfo))
                {
                    Log.Debug("Processing search result success={ResponseSuccess} PA id {PaId}, state: {InventoryReportSearchPaStates}", response.Success, paId, paInfo.State);

                    // Result data is kept even for failed responses; ProcessSearchFinishedOrFailed
                    // saves data for any adapter in a final state that has it.
                    paInfo.ResultData = networkScanResultsContainer;

                    if (response.Success)
                    {
                        paInfo.State = InventoryReportSearchPaStates.FinishedSuccessful;
                    }
                    else
                    {
                        paInfo.State = InventoryReportSearchPaStates.FinishedFailed;
                        // Counted for the completion notification sent by
                        // ProcessSearchFinishedOrFailed.
                        search.FailedPaCount++;
                    }
                }

                // IsFinalLogicStarted makes only the first reply that completes the set start the
                // finish; the timer path is kept from repeating it by the removal of the report
                // entry.
                if (search.PaStates.Values.All(x => x.IsFinalState) && !search.IsFinalLogicStarted)
                {
                    search.IsFinalLogicStarted = true;
                    isSearchFinished = true;
                }
            }
        }

        if (isSearchFinished && search != null)
        {
            await this.ProcessSearchFinishedOrFailed(search.ReportId).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Timer callback. It is async void, so the catch keeps an exception from escaping onto the
    /// thread pool, where it would end the process.
    /// </summary>
    private async void ProcessSearchTimeout(object? state)
    {
        try
        {
            // The timer state is the report id set when the search was started; if the search was
            // already finished and cleaned, the finish call finds nothing and does nothing.
            int reportId = (int)state!;
            await this.ProcessSearchFinishedOrFailed(reportId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to process process a network inventory search result on timer");
        }
    }

    /// <summary>
    /// Forgets a search: disposes its timer and removes its report entry plus the adapter entries
    /// keyed by each adapter id in its PaStates. Does nothing if the report has no entry, so
    /// repeated calls are harmless.
    /// </summary>
    private void CleanSearchTracking(int reportId)
    {
        if (this.activeSearchesByReportId.TryGetValue(reportId, out InventoryReportSearch? search))
        {
            if (search.TimeoutTimer != null)
            {
                search.TimeoutTimer.Dispose();
                search.TimeoutTimer = null;
            }

            this.activeSearchesByReportId.Remove(reportId);

            foreach (InventoryReportSearchPaInfo info in search.PaStates.Values)
            {
                _ = this.activeSearchesByPaId.Remove(info.PaId);
            }
        }
    }

    /// <summary>
    /// Ends a search rejected at confirmation, such as one with a busy adapter, through the normal
    /// finish path but without the browser notification.
    /// </summary>
    private async Task ProcessSearchConfirmedNotStarted(int reportId)
    {
        await this.ProcessSearchFinishedOrFailed(reportId, false).ConfigureAwait(false);
    }

    private async Task ProcessSearchConfirmedStarted(int reportId)
    {
        await Task.CompletedTask.ConfigureAwait(false);
    }

    /// <summary>
    /// Writes one adapter's scan result into the inventory and links the devices to the report,
    /// returning the number of scan entries and the number of devices newly linked to this report.
    /// </summary>
    private async Task<(int FoundDevicesCount, int NewDevicesCount)> SaveSearchResult(ApplicationDbContext context, int paId, NetworkScanResultContainer networkScanResultContainer, int reportId)
    {
        DateTimeOffset devicesDiscoveredTime = DateTimeOffset.UtcNow;

        int newReportDevicesCount = 0;
        Log.Debug("Updating network inventory for pa id {PaId}", paId);

        // A container without a result dictionary is treated as an empty scan, giving zero devices
        // and no new report links.
        Dictionary<string, NetworkScanResult> networkScanResults = networkScanResultContainer.NetworkScanResults ?? new Dictionary<string, NetworkScanResult>();
        Log.Debug("Found {Count} device(s) at pa id {PaId}", networkScanResults.Count, paId);

        // Loads existing inventory devices in one query by MAC address; each scan entry is then
        // matched against this list by exact MAC string equality.
        List<InventoryDevice> foundInventoryDevices = (await this.NetworkInventoryDatabaseService.GetDevicesByMacAdressesAsync(context, networkScanResults.Values.Select(x => x.MacAddress)).ConfigureAwait(false)).ToList();
        // Built once per adapter result so every scan entry can be matched against managed devices
        // by normalized MAC.
        Dictionary<string, IDevice> managedDevicesMacAddress = this.GetManagedDevicesMacAddress(context);
        List<InventoryDevice> foundActiveDevicesInProtocol = new List<InventoryDevice>(networkScanResults.Count);
        List<InventoryDevice> newDevicesToCreate = new List<InventoryDevice>();

        foreach (KeyValuePair<string, NetworkScanResult> kvp in networkScanResults)
        {
            NetworkScanResult networkScanResult = kvp.Value;
            InventoryDevice? existInventoryDevice = foundInventoryDevices.FirstOrDefault(x => x.MacAddress == kvp.Value.MacAddress);

            // Unknown MACs get a new device that is only collected here and created in the
            // database later, after the MobiControl lookup has run on it.
            if (existInventoryDevice == null)
            {
                existInventoryDevice = new InventoryDevice
                {
                    MacAddress = kvp.Value.MacAddress,
                    Description = string.Empty,
                    FirstSeenTime = devicesDiscoveredTime,
                    FirstTimeAtThisIP = devicesDiscoveredTime,
                    ManagedIn = InventoryDeviceMangedIn.None
                };

                newDevicesToCreate.Add(existInventoryDevice);
            }
            else
            {
                foundActiveDevicesInProtocol.Add(existInventoryDevice);
            }

            SetInventoryDevicePropertiesFromNetworkScanResult(existInventoryDevice, networkScanResult, paId, devicesDiscoveredTime);
            // Linking may set ManagedIn to ManagementServer, which excludes the device from the
            // MobiControl lookups below.
            this.LinkInventoryDeviceToManagedDevice(existInventoryDevice, managedDevicesMacAddress);
        }

        MobiControlConfig? mobiControlSettings = this.SettingsDatabaseService.FindSettingByName<MobiControlConfig>(context, "MobiControlConfig");

        // Existing and new devices are looked up separately; each call does nothing for an empty
        // list or when the MobiControl settings are missing or disabled.
        await this.LinkInventoryDeviceToMobiControlDevice(mobiControlSettings,
                foundActiveDevicesInProtocol.Where(x => x.ManagedIn != InventoryDeviceMangedIn.ManagementServer).ToList())
            .ConfigureAwait(false);

        await this.LinkInventoryDeviceToMobiControlDevice(mobiControlSettings,
                newDevicesToCreate.Where(x => x.ManagedIn != InventoryDeviceMangedIn.ManagementServer).ToList())
            .ConfigureAwait(false);

        // The created devices are appended so that both existing and newly created devices are
        // linked to the report below.
        foundActiveDevicesInProtocol.AddRange(await this.NetworkInventoryDatabaseService.CreateDevicesAsync(context, newDevicesToCreate).ConfigureAwait(false));
        Log.Debug("Created new {Count} inventory device(s)", newDevicesToCreate.Count);

        // Devices already linked to this report only get their last-seen time in the report
        // refreshed.
        List<InventoryReportDevice> existingReportDevices = (await this.NetworkInventoryDatabaseService.GetReportDevicesAsync(context, reportId, foundActiveDevicesInProtocol.Select(x => x.Id)).ConfigureAwait(false)).ToList();
        IEnumerable<int> existingReportDeviceIds = existingReportDevices.Select(x => x.InventoryDeviceId);
        foreach (InventoryReportDevice reportDevice in existingReportDevices)
        {
            reportDevice.LastTimeAtThisReport = devicesDiscoveredTime;
        }

        // Devices not yet linked get a new report link marked Seen = false;
        // MarkReportAllDevicesAsSeenAsync runs earlier in the finish, so after a search only links
        // added by that search remain unseen.
        IEnumerable<InventoryReportDevice> newReportDevices = foundActiveDevicesInProtocol
            .Where(x => !existingReportDeviceIds.Contains(x.Id))
            .Select(x => new InventoryReportDevice
            {
                InventoryDeviceId = x.Id,
                InventoryReportId = reportId,
                FirstTimeAtThisIP = devicesDiscoveredTime,
                LastTimeAtThisReport = devicesDiscoveredTime,
                Seen = false
            });

        // This count is of devices new to the report, not of newly created inventory devices; a
        // known device found by this report for the first time counts too.
        newReportDevicesCount = newReportDevices.Count();

        await this.NetworkInventoryDatabaseService.CreateReportDevicesAsync(context, reportId, newReportDevices).ConfigureAwait(false);

        await context.SaveChangesAsync().ConfigureAwait(false);

        return (networkScanResultContainer.NetworkScanResults?.Count ?? 0, newReportDevicesCount);
    }

    /// <summary>
    /// Finishes a search, whether reached through the last result, the timeout timer or a rejected
    /// confirmation: saves all adapter results in one transaction, removes the tracking and
    /// optionally notifies the browser.
    /// </summary>
    private async Task ProcessSearchFinishedOrFailed(int reportId, bool sendNotification = true)
    {
        InventoryReport? report = null;
        InventoryReportSearch? search = null;

        int foundDevicesCount = 0;
        int newDevicesCount = 0;

        Log.Debug("Network inventory search finished for report {ReportId}", reportId);
        // The whole save runs under the lock so no reply can change adapter states while they are
        // read and written here.
        using (await this.locker.LockAsync().ConfigureAwait(false))
        {
            // If the search is no longer tracked, for example because another trigger finished it
            // first, nothing is saved and, with report and search staying null or untracked, no
            // notification is sent.
            if (this.activeSearchesByReportId.TryGetValue(reportId, out search) && search.PaStates != null && search.PaStates.Any())
            {
                using ApplicationDbContext locaDbContext = this.MsDbContextFactory.CreateNewApplicationDbContext();
                using IDbContextTransactionProxy transaction = locaDbContext.BeginTransaction();

                report = await this.NetworkInventoryDatabaseService.GetReportAsync(locaDbContext, search.ReportId).ConfigureAwait(false);

                if (report != null)
                {
                    // The previous start and finish times are kept before being overwritten, and
                    // the previous finish time is passed on in the notification.
                    report.PreviousSearchStartedAt = report.LastSearchStartedAt;
                    report.PreviousSearchFinishedAt = report.LastSearchFinishedAt;
                    report.LastSearchStartedAt = search.StartedAt;
                    List<InventoryReportWarning> warnings = this.SearchPaStatesToWarnings(search);

                    // Runs before any result is saved, so the report links created during this
                    // finish keep Seen = false.
                    await this.NetworkInventoryDatabaseService.MarkReportAllDevicesAsSeenAsync(locaDbContext, report.Id).ConfigureAwait(false);
                    await this.NetworkInventoryDatabaseService.UpdateReportWarnings(locaDbContext, report.Id, warnings).ConfigureAwait(false);

                    foreach (InventoryReportSearchPaInfo paInfo in search.PaStates.Values)
                    {
                        // Adapters still without a final state at this point are recorded as timed
                        // out; adapters in a final state but without result data are recorded as
                        // failed.
                        if (!paInfo.IsFinalState)
                        {
                            paInfo.State = InventoryReportSearchPaStates.ResponseTimeout;
                        }
                        else if (paInfo.ResultData == null)
                        {
                            paInfo.State = InventoryReportSearchPaStates.FinishedFailed;
                        }
                        else
                        {
                            (int pc, int npc) = await this.SaveSearchResult(locaDbContext, paInfo.PaId, paInfo.ResultData!, search.ReportId).ConfigureAwait(false);
                            // Counts are summed over all adapters; a device reported by two
                            // adapters adds to the found count twice.
                            foundDevicesCount += pc;
                            newDevicesCount += npc;
                        }
                    }

                    // Stamped after the results are saved, so the devices this search found fall
                    // within its window.
                    report.LastSearchFinishedAt = DateTimeOffset.UtcNow;

                    await locaDbContext.SaveChangesAsync().ConfigureAwait(true);

                    transaction.Commit();
                }

                // Tracking is removed even when the report no longer exists, so the report id and
                // its adapters become free for a new search.
                this.CleanSearchTracking(reportId);
            }
        }

        // The notification is sent outside the lock and only when a report was loaded and the
        // caller asked for it.
        if (sendNotification && report != null && search != null)
        {
            this.BrowserNotificationService.SendNetworkInventorySearchFinished(report.Id, report.Name, foundDevicesCount, newDevicesCount, search.FailedPaCount, search.StartedByUserId, report.PreviousSearchFinishedAt);
        }
    }

    /// <summary>
    /// Estimated waiting timeout:
    /// <para> - host count devided by parallel execution count plus one, each batch takes the timeout per host. </para>
    /// <para> - plus one more timeout per host </para>
    /// <para> - plus the network timeout</para>.
    /// </summary>
    /// <param name="hostCount">How many host will be in scan.</param>
    /// <returns>Duration in MSec.</returns>
    private static int EstimatePaSearchDuration(int hostCount)
    {
        // For example, with 10 parallel pings, 1,000 ms per host and a 5,000 ms network timeout,
        // 25 hosts give (25 / 10 + 1) = 3 batches, since the division truncates, so 3,000 + 1,000
        // + 5,000 + 10,000 = 19,000 ms.
        return
            ((hostCount / MSParameterInfo.NetworkInventoryParallelPingsPerPA) + 1) * MSParameterInfo.NetworkInventoryPingTimeoutPerHost +
            MSParameterInfo.NetworkInventoryPingTimeoutPerHost +
            MSParameterInfo.NetworkInventoryPingNetworkTimeout +
            10000; // + 10 sec opening and closeing connections.
    }

    /// <summary>
    /// Builds the start action for one adapter and hands it to the transaction engine; the
    /// adapter's confirmation and results come back later through ProcessPaConfirmationMessage and
    /// ProcessSearchResult.
    /// </summary>
    private async Task InitiateSendingMessageToTransactionEngineAsync(string protocolInternalAdapterId, string protocolInternalId, int paTotalDuration, string? ipRange = null)
    {
        // The adapter receives its total time budget and the same parallelism and per-host timeout
        // values used in the duration estimate, so both sides work from the same numbers.
        Dictionary<string, string> properties = new Dictionary<string, string>
        {
            { NetworkInventoryConstants.StartTotalTimeout, paTotalDuration.ToString() },
            { NetworkInventoryConstants.StartNumberOfParallelPings, MSParameterInfo.NetworkInventoryParallelPingsPerPA.ToString() },
            { NetworkInventoryConstants.StartTimeoutPerPing, MSParameterInfo.NetworkInventoryPingTimeoutPerHost.ToString() },
            { NetworkInventoryConstants.StartSearchId, "" },
        };

        // A blank or null range is left out entirely instead of being sent as an empty value.
        if (!string.IsNullOrWhiteSpace(ipRange))
        {
            properties[NetworkInventoryConstants.StartSearchInputRange] = ipRange;
        }

        Action? action = this.ActionCreationService.CreateAction("GetConnectNetworkInventory",
            "GetConnectNetworkInventory", properties);

        Log.Information("{StartSearchActionId} initiated for Protocol adapter id {ProtocolInternalAdapterId} over {IpRange}",
            "GetConnectNetworkInventory", protocolInternalAdapterId, ipRange);
        // Each invocation gets a new request id from the shared helper.
        uint requestId = RequestIdHelper.GetNextRequestId();

        ProtocolActionInvocation protocolActionInvocation = new ProtocolActionInvocation
        {
            Action = action,
            RequestId = requestId,
            ProtocolAdapterId = protocolInternalAdapterId,
            ProtocolId = protocolInternalId,
            ActionTrackingInfo = new ActionTrackingInfo()
        };

        Log.Information("Initiate sending message to transaction engine for {StartSearchActionId} and request id {RequestId}",
            "GetConnectNetworkInventory", requestId);

        IncomingTransactionEngineMessage transactionEngineMessage = new IncomingTransactionEngineMessage
        {
            ProtocolAction = protocolActionInvocation
        };
        await this.CommunicationService.SendMsgToTransactionEngineAsync(transactionEngineMessage);
    }

    private async Task SendStopSearchMessageToProtocolAdapterAsync(string protocolInternalAdapterId, string protocolInternalId, string searchId)
    {
        Action? action = this.ActionCreationService.CreateAction("StopConnectNetworkInventory",
            "StopConnectNetworkInventory",
            new Dictionary<string, string>
            {
                { NetworkInventoryConstants.StopSearchId, searchId }
            });

        uint requestId = RequestIdHelper.GetNextRequestId();

        ProtocolActionInvocation protocolActionInvocation = new ProtocolActionInvocation
        {
            Action = action,
            RequestId = requestId,
            ProtocolAdapterId = protocolInternalAdapterId,
            ProtocolId = protocolInternalId,
            ActionTrackingInfo = new ActionTrackingInfo()
        };

        Log.Information("Initiate sending message to transaction engine for {StopSearchActionId} and request id {RequestId}",
            "StopConnectNetworkInventory", requestId);

        IncomingTransactionEngineMessage transactionEngineMessage = new IncomingTransactionEngineMessage
        {
            ProtocolAction = protocolActionInvocation
        };
        await this.CommunicationService.SendMsgToTransactionEngineAsync(transactionEngineMessage);
    }

    /// <summary>
    /// Builds a lookup from normalized MAC address to managed device, using every device-type
    /// property with the MAC semantic type. Keys compare case-insensitively, and when two devices
    /// share a MAC the one read last wins.
    /// </summary>
    private Dictionary<string, IDevice> GetManagedDevicesMacAddress(ApplicationDbContext context)
    {
        // { MAC address without separators, managed device }
        Dictionary<string, IDevice> result = new Dictionary<string, IDevice>(StringComparer.InvariantCultureIgnoreCase);

        Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypesDictionary = this.DeviceTypesService.GetDeviceTypePropertiesBySemanticType(SemanticType.macaddress, null);

        ICacheManagerDevice deviceCacheManager = this.CacheManager.GetCacheManagerDevice();

        // Only approved, non-deleted cached devices whose type has at least one MAC property are
        // considered.
        Func<CachedDevice, bool> matchingDevicesInCachePredicate = device => deviceTypesDictionary.Keys.Contains(device.DeviceTypeId!.Value) && device.Approved && !device.Deleted;

        foreach (int deviceId in deviceCacheManager.GetDeviceIdsWhere(matchingDevicesInCachePredicate))
        {
            IDevice device = deviceCacheManager.GetDeviceById(deviceId);
            if (device.DeviceTypeId.HasValue)
            {
                foreach (ProfilePropertyView propertyView in deviceTypesDictionary[device.DeviceTypeId.Value])
                {
                    if (this.CacheManager.GetCacheManagerDevice()
                        .TryGetDeviceProp_Legacy(device.Id, propertyView.Id, out string? mac))
                    {
                        // Normalized the same way as inventory MACs in
                        // LinkInventoryDeviceToManagedDevice, so "AA:BB:CC:DD:EE:FF" and
                        // "aa-bb-cc-dd-ee-ff" reach the same key.
                        mac = this.FormatMacAddress(mac!);

                        result[mac] = device;
                    }
                }
            }
        }

        return result;
    }

    private static void SetInventoryDevicePropertiesFromNetworkScanResult(InventoryDevice device, NetworkScanResult networkScanResult, int paId, DateTimeOffset discoveredTime)
    {
        // The first-seen time at this IP restarts when the device shows up on another adapter or
        // another IP; otherwise the earlier time is kept.
        if (device.ProtocolAdapterId != paId || device.Ip != networkScanResult.Ip)
        {
            device.FirstTimeAtThisIP = discoveredTime;
        }

        device.ProtocolAdapterId = paId;
        device.Ip = networkScanResult.Ip;
        device.HostName = networkScanResult.HostName;
        // Model and manufacturer from the scan only fill empty values and never replace ones
        // already stored.
        device.Model = device.Model ?? networkScanResult.Model;
        device.Manufacturer = device.Manufacturer ?? networkScanResult.Manufacturer;
        device.LastSeenTime = discoveredTime;
    }

    /// <summary>
    /// Links an inventory device to a managed device with the same normalized MAC, copying its id
    /// and name and marking it as managed by the management server.
    /// </summary>
    private void LinkInventoryDeviceToManagedDevice(InventoryDevice device, Dictionary<string, IDevice> managedDevicesMac)
    {
        ICacheManagerDevice deviceCacheManager = this.CacheManager.GetCacheManagerDevice();

        string mac = this.FormatMacAddress(device.MacAddress);
        if (managedDevicesMac.TryGetValue(mac, out IDevice? managedDevice))
        {
            Log.Debug(
                "Inventory with Mac address {DeviceMacAddress} matches Connect device (Id = {ManagedDeviceId}, name = {ManagedDeviceName}).",
                device.MacAddress, managedDevice.Id, managedDevice.Name);

            device.DeviceId = managedDevice.Id;
            device.DeviceName = managedDevice.Name;
            device.ManagedIn = InventoryDeviceMangedIn.ManagementServer;

            // Model and manufacturer from the managed device's cached properties replace any
            // values taken from the scan.
            if (deviceCacheManager.TryGetDeviceProp_Legacy(managedDevice.Id, "base-module#model-id", out string? value))
            {
                device.Model = value;
            }

            if (deviceCacheManager.TryGetDeviceProp_Legacy(managedDevice.Id, "base-module#manufacturer", out string? value2))
            {
                device.Manufacturer = value2;
            }
        }
    }

    private async Task LinkInventoryDeviceToMobiControlDevice(MobiControlConfig settings, List<InventoryDevice> devices)
    {
        if (devices.Any() && this.CheckMobiControlSettings(settings))
        {
            await this.MobiControlClient.SearchMobiControlDevices(settings, devices);
        }
    }

    private bool CheckMobiControlSettings(MobiControlConfig? settings)
    {
        if (settings == null)
        {
            Log.Warning("Cannot search MobiControl devices. MobiControl server configuration does not exist.");
            return false;
        }

        if (!settings.Enabled)
        {
            Log.Warning("Cannot search MobiControl devices. MobiControl server configuration is disabled.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Remove "-" and ":" and ".".
    /// </summary>
    /// <param name="macAddress">Mac address.</param>
    /// <returns>Formated result.</returns>
    private string FormatMacAddress(string macAddress)
    {
        if (string.IsNullOrEmpty(macAddress))
        {
            return "";
        }

        // First pass counts the characters that will remain so string.Create can allocate the
        // exact length; the second pass copies them. For example, "AA-BB-CC-DD-EE-FF" has 12
        // remaining characters and becomes "AABBCCDDEEFF"; letter case is unchanged.
        int length = macAddress.Count(symbol => symbol != '-' && symbol != ':' && symbol != '.');

        return string.Create(length, macAddress, (span, mac) =>
        {
            int writeIndex = 0;
            foreach (char symbol in mac)
            {
                switch (symbol)
                {
                    case '-':
                    case ':':
                    case '.':
                        continue;
                    default:
                        span[writeIndex++] = symbol;
                        break;
                }
            }

            return;
        });
    }

    /// <summary>
    /// Turns each adapter state that maps to an error code into a warning for the report; states
    /// without a code, such as Started, produce none.
    /// </summary>
    private List<InventoryReportWarning> SearchPaStatesToWarnings(InventoryReportSearch search)
    {
        List<InventoryReportWarning> warnings = new List<InventoryReportWarning>();

        if (search?.PaStates != null)
        {
            foreach (InventoryReportSearchPaInfo paInfo in search.PaStates.Values)
            {
                int? errCode = StateToErrorCode(paInfo.State);
                if (errCode.HasValue)
                {
                    warnings.Add(new InventoryReportWarning
                    {
                        InventoryReportId = search.ReportId,
                        ProtocolAdapterId = paInfo.PaId,
                        ErrorCode = errCode,
                    });

                    Log.Debug("Warning in the Network Inventory search for PA Id: {StatePaId} state {InventoryReportSearchPaStates}, errorCode {ErrCode}",
                        paInfo.PaId, paInfo.State, errCode);
                }
            }
        }

        return warnings;
    }

    private (bool IsAllPasStarted, bool IsAnyPaFailedToStart) CheckConfirmationResults(InventoryReportSearch search)
    {
        // True when no adapter is Started or still waiting in StartMessageSent, that is when none
        // of them is running the search.
        bool isAllPasStarted = search.PaStates.Values.All(x => x.State != InventoryReportSearchPaStates.Started && x.State != InventoryReportSearchPaStates.StartMessageSent);
        bool isAnyPaFailedToStart = search.PaStates.Values.Any(x => x.State == InventoryReportSearchPaStates.Busy);

        return (isAnyPaFailedToStart, isAllPasStarted);
    }

    /// <summary>
    /// Maps failure, busy, timeout and not-available states to their error codes; every other state
    /// returns null and yields no warning.
    /// </summary>
    private int? StateToErrorCode(InventoryReportSearchPaStates state)
    {
        switch (state)
        {
            case InventoryReportSearchPaStates.FinishedFailed:
                return (int?)ErrorCode.NetworkInventoryProtocolAdapterSearchFailed;
            case InventoryReportSearchPaStates.Busy:
                return (int?)ErrorCode.NetworkInventoryProtocolAdapterSearchInProgress;
            case InventoryReportSearchPaStates.ResponseTimeout:
                return (int?)ErrorCode.NetworkInventoryProtocolAdapterSearchTimeout;
            case InventoryReportSearchPaStates.NotAvailable:
                return (int?)ErrorCode.NetworkInventoryProtocolAdapterNotAvaialbleForSearch;
            default:
                break;
        }

        return null;
    }
}
