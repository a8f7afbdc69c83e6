/*
 * Decides whether each connected protocol adapter (PA) runs an older version than the management
 * server and, if so, drives a remote update. The update works by sending it an
 * "UpdatePAFromPortableInstaller" action through the transaction engine. Per-PA update state lives
 * in a concurrent map keyed by PA database id. Initialize, CheckVersionUpdateOptionsAsync and
 * OnPaVersionInformationReceived create entries, and the private helpers change them in place. A
 * start builds the installer, key and certificate inputs, marks the state PreparingForUpdate and
 * sends the action. The PA's confirmation then moves it to InProgress, or triggers a retry or a
 * permanent Failed. SetStalledProcessedToFailed fails states stuck too long in either phase.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.Installer;
using Dratavo.Connect.ManagementServer.Services.Licensing;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Services.Communication;

/// <summary>
/// Public surface used by connection handling, user requests and periodic checks; every version
/// comparison goes against the cached server version.
/// </summary>
public interface IProtocolAdapterRemoteUpdateService
{
    void Initialize();
    ProductVersion GetCurrentMsVersion(ApplicationDbContext context);
    Task<(bool isUpToDate, bool updateReady)> CheckVersionUpdateOptionsAsync(ApplicationDbContext context, ProtocolAdapter pa);
    Task OnUpdateStartedConfirmationFromPaAsync(ApplicationDbContext context, ActionResponse response);
    Task<(ProductVersion currentVersion, string? error)> TryExecuteUserInitiatedActionAsync(ProtocolAdapter pa);
    Task StartRemoteUpdateAsync(ApplicationDbContext context, ProtocolAdapter pa);
    ProtocolAdapterUpdateStatus OnPaVersionInformationReceived(int protocolAdapterId, string paVersion);
    ProtocolAdapterUpdateStatus GetUpdateStatus(int protocolAdapterId, string version);
    void SetStalledProcessedToFailed();
}

public class ProtocolAdapterRemoteUpdateService : IProtocolAdapterRemoteUpdateService
{
    /// <summary>
    /// Serilog logger tagged with this class as its source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// PAs older than this version are reported as not supporting remote updates, whatever the
    /// server version is.
    /// </summary>
    private static readonly ProductVersion FirstVersionThatSupportsUpdates = new("2025.0.0.0");
    /// <summary>
    /// Cached server version. It stays null until Initialize or GetCurrentMsVersion fills it, and
    /// IsUpToDate compares every PA version against it.
    /// </summary>
    private ProductVersion? msVersion;

    private readonly IActionCreationService actionCreationService;
    private readonly ICertificateService certificateService;
    private readonly ICommunicationService communicationService;
    private readonly IFileStoreClient fileStoreClient;
    private readonly IInstallerService installerService;
    private readonly ILicenseService licenseService;
    private readonly IProtocolAdapterInMemoryService protocolAdapterInMemoryService;
    private readonly IProtocolAdaptersDatabaseService protocolAdaptersDatabaseService;
    private readonly IMsDbContextFactory msDbContextFactory;

    /// <summary>
    /// Update state per PA database id. The private helpers index it directly, so they throw
    /// KeyNotFoundException for an id that has no entry.
    /// </summary>
    private readonly ConcurrentDictionary<int, ProtocolAdapterUpdateState> protocolAdapterIdUpdateStateMap = new();

    // We allow for essentially four concurrent connection to the database for the operations that use the lock.
    // Important: in case more connection are needed it's important to increase the max pool size of the connection.
    private readonly SemaphoreSlim dbContextLock = new(4, 4);

    /// <summary>
    /// Only stores the injected services; no state is loaded until Initialize runs.
    /// </summary>
    public ProtocolAdapterRemoteUpdateService(
        IActionCreationService actionCreationService,
        ICertificateService certificateService,
        ICommunicationService communicationService,
        IFileStoreClient fileStoreClient,
        IInstallerService installerService,
        ILicenseService licenseService,
        IProtocolAdapterInMemoryService protocolAdapterInMemoryService,
        IProtocolAdaptersDatabaseService protocolAdaptersDatabaseService,
        IMsDbContextFactory msDbContextFactory)
    {
        this.actionCreationService = actionCreationService;
        this.certificateService = certificateService;
        this.communicationService = communicationService;
        this.fileStoreClient = fileStoreClient;
        this.installerService = installerService;
        this.licenseService = licenseService;
        this.protocolAdapterInMemoryService = protocolAdapterInMemoryService;
        this.protocolAdaptersDatabaseService = protocolAdaptersDatabaseService;
        this.msDbContextFactory = msDbContextFactory;
    }

    /// <summary>
    /// Loads the server version and seeds one state per PA known in memory. A non-empty map counts
    /// as initialized, so a call made while no PAs exist runs the load again next time.
    /// </summary>
    public void Initialize()
    {
        if (!protocolAdapterIdUpdateStateMap.IsEmpty)
        {
            return; // Already initialized
        }

        // Short-lived context used only to read the product version, and disposed when the method
        // returns.
        using var context = msDbContextFactory.CreateNewApplicationDbContext();
        msVersion = GetMsVersionFromDb(context);

        foreach (var pa in protocolAdapterInMemoryService.GetAllProtocolAdapters())
        {
            // Example: with a server version of 2025.1.0.0, a PA reporting 2024.3.0.0 gets a state
            // that is not up to date.
            var isUpToDate = IsUpToDate(pa.Version);
            var state = new ProtocolAdapterUpdateState(pa.Id, isUpToDate, pa.Version);
            // TryAdd keeps any entry that another caller has already added for the same id.
            protocolAdapterIdUpdateStateMap.TryAdd(pa.Id, state);
        }
    }

    /// <summary>
    /// Reads the database only on the first call after construction. Later calls ignore the context
    /// and return the cached value.
    /// </summary>
    public ProductVersion GetCurrentMsVersion(ApplicationDbContext context)
    {
        msVersion ??= GetMsVersionFromDb(context);

        return msVersion;
    }

    /// <summary>
    /// Parses the product version string from the license service's product information view.
    /// </summary>
    private ProductVersion GetMsVersionFromDb(ApplicationDbContext context)
    {
        return new ProductVersion(licenseService.GetProductInformationView(context).ProductVersion);
    }

    /// <summary>
    /// Empty versions and versions containing any letter count as not up to date without parsing.
    /// Otherwise a PA at or above the server version, including a newer one, counts as current.
    /// Example: PA "2025.1.0.0" against server "2025.1.0.0" gives true.
    /// </summary>
    private bool IsUpToDate(string paVersionString)
    {
        if (string.IsNullOrEmpty(paVersionString))
        {
            return false; // No version available
        }

        if (paVersionString.Any(char.IsLetter))
        {
            return false; // It's a placeholder
        }

        var paVersion = new ProductVersion(paVersionString);
        return paVersion >= msVersion;
    }

    /// <summary>
    /// Same placeholder rule as IsUpToDate, but compared with the fixed minimum instead of the
    /// server version, so it does not depend on the cache. Example: "2024.9.9.9" gives false.
    /// </summary>
    private static bool SupportsRemoteUpdates(string paVersionString)
    {
        if (string.IsNullOrEmpty(paVersionString) || paVersionString.Any(char.IsLetter))
        {
            return false; // It's a placeholder
        }

        var paVersion = new ProductVersion(paVersionString);
        return paVersion >= FirstVersionThatSupportsUpdates;
    }

    /// <summary>
    /// Returns whether the PA is current and whether an update could be sent now. A true
    /// updateReady requires a successful infrastructure check, which uploads the installer and
    /// builds all action inputs.
    /// </summary>
    public async Task<(bool isUpToDate, bool updateReady)> CheckVersionUpdateOptionsAsync(
        ApplicationDbContext context,
        ProtocolAdapter pa)
    {
        var supportsRemoteUpdates = SupportsRemoteUpdates(pa.Version);

        // Id 0 is a PA without a database id (logged as Id=N/A). This path reads and writes no map
        // entry, so attempt limits and Failed status do not apply to it.
        if (pa.Id == 0)
        {
            if (IsUpToDate(pa.Version))
            {
                return (isUpToDate: true, updateReady: false);
            }

            if (!supportsRemoteUpdates)
            {
                Log.Debug(
                    "PA Type={PaComponentType} Id=N/A InternalId={PaInternalId} does not support remote updates. Its version is {PaVersion}",
                    pa.ComponentType,
                    pa.InternalId,
                    pa.Version);
                return (isUpToDate: false, updateReady: false);
            }

            // The inputs built by the check are discarded; the actual update builds them again.
            var isInfrastructureReadyForOnTouch = await IsInfrastructureReadyAsync(context, pa.RuntimeIdentifier);
            return (isUpToDate: false, updateReady: isInfrastructureReadyForOnTouch);
        }

        // On protocol adapter registration
        if (!protocolAdapterIdUpdateStateMap.ContainsKey(pa.Id))
        {
            // First time this id is seen: its state is created from the reported version before
            // any of the checks below read it.
            var isUpToDate = IsUpToDate(pa.Version);
            var newUpdateState = new ProtocolAdapterUpdateState(pa.Id, isUpToDate, pa.Version);
            protocolAdapterIdUpdateStateMap.TryAdd(pa.Id, newUpdateState);
        }

        // A current PA has its status set to UpToDate and its attempt count and timestamp cleared.
        // A PA that reconnects after a successful update therefore starts fresh.
        if (IsUpToDate(pa.Version))
        {
            Log.Debug(
                "PA Type={PaComponentType} Id={PaId} InternalId={PaInternalId} is up to date. Its version is {PaVersion}",
                pa.ComponentType,
                pa.Id,
                pa.InternalId,
                pa.Version);

            Log.Debug("Updating PA status to UpToDate and resetting update attempt count");
            ChangeProtocolAdapterOnUpdateSuccessful(pa.Id);
            return (isUpToDate: true, updateReady: false);
        }

        // Unsupported versions return without touching the state, so the PA keeps whatever status
        // it had.
        if (!supportsRemoteUpdates)
        {
            Log.Debug(
                "PA Type={PaComponentType} Id={PaId} InternalId={PaInternalId} does not support remote updates. Its version is {PaVersion}",
                pa.ComponentType,
                pa.Id,
                pa.InternalId,
                pa.Version);
            return (isUpToDate: false, updateReady: false);
        }

        Log.Information(
            "PA Type={PaComponentType} Id={PaId} InternalId={PaInternalId} is outdated. The version is {PaVersion}",
            pa.ComponentType,
            pa.Id,
            pa.InternalId,
            pa.Version);

        // The entry is guaranteed above, so the direct index finds it.
        var updateState = protocolAdapterIdUpdateStateMap[pa.Id];
        // Failed is sticky here: this path returns updateReady false until an up-to-date check or
        // a new version report replaces the state.
        if (updateState.ProtocolAdapterUpdateStatus == ProtocolAdapterUpdateStatus.Failed)
        {
            Log.Information(
                "PA update status is {UpdateStateProtocolAdapterUpdateStatus}. Can't continue with update",
                updateState.ProtocolAdapterUpdateStatus);

            return (isUpToDate: false, updateReady: false);
        }

        // Example: if the limit were 3 and three requests had been sent, the state is marked
        // Failed and later checks stop at the Failed test above.
        if (updateState.ProtocolAdapterUpdateAttemptCount >= MSParameterInfo.PaRemoteUpdateMaxAttempts)
        {
            Log.Information(
                "PA update won't continue as number of attempts exceeds the limit. Count = {UpdateStateProtocolAdapterUpdateAttemptCount}",
                updateState.ProtocolAdapterUpdateAttemptCount);

            updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.Failed;

            return (isUpToDate: false, updateReady: false);
        }

        // A failed infrastructure check also marks the state Failed, so this PA is not retried on
        // later checks.
        var isInfrastructureReady = await IsInfrastructureReadyAsync(context, pa.RuntimeIdentifier);
        if (!isInfrastructureReady)
        {
            Log.Information("PA update can't start as update infrastructure is not ready");
            updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.Failed;
        }

        return (isUpToDate: false, updateReady: isInfrastructureReady);
    }

    /// <summary>
    /// Waits for any installer upload in progress, then builds the full action inputs only to prove
    /// that they can be built. Any exception from either step is logged and turned into false
    /// instead of propagating.
    /// </summary>
    private async Task<bool> IsInfrastructureReadyAsync(
        ApplicationDbContext context,
        RuntimeIdentifier runtimeIdentifier)
    {
        try
        {
            await installerService.WaitForPackageUploadToFileStoreToCompleteAsync(runtimeIdentifier);
            await BuildActionInputsAsync(context, runtimeIdentifier);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Remote PA Update Failed. Action inputs can't be supplied for runtime {RuntimeIdentifier}", runtimeIdentifier);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Handles the PA's reply to the update action in one of three ways. Success means the install
    /// started. "Already in progress" gives back the attempt. Any other reply is a failure that
    /// either ends the update permanently or resends it.
    /// </summary>
    public async Task OnUpdateStartedConfirmationFromPaAsync(ApplicationDbContext context, ActionResponse response)
    {
        // The response carries the internal id, while the state map is keyed by database id, so
        // the PA is resolved from memory first.
        var protocolAdapter = protocolAdapterInMemoryService
                              .GetProtocolAdapterByInternalId(response.ProtocolAdapterInternalId);

        if (response.Success)
        {
            // Moves the state to InProgress and restarts its timestamp, so the execution timeout
            // counts from this confirmation.
            UpdateProtocolAdapterInfoOnUpdateStarted(protocolAdapter.Id);

            Log.Information(
                "PA Id={PaId} remote update successfully started. PA response: {ResponseMessage}, {ResponseMetadata}",
                protocolAdapter.Id,
                response.Message,
                response.Metadata);
        }
        else if (response.Message.Contains("An action to run a portable installer is already in progress"))
        {
            // The installer is already running on the PA, so this request is not counted as an
            // extra attempt.
            Log.Information(
                "PA Id={PaId} remote update is already in progress for PA = {ResponseProtocolAdapterInternalId}",
                protocolAdapter.Id,
                response.ProtocolAdapterInternalId);

            AdjustAttemptCountOnUpdateAlreadyInProgress(protocolAdapter.Id);
        }
        else
        {
            // Without a tracked state, the permanent-failure checks are skipped and the update is
            // resent straight away.
            if (protocolAdapterIdUpdateStateMap.TryGetValue(protocolAdapter.Id, out var updateState))
            {
                var isPermanentFailure = false;

                var unsupportedPrefix = "Remote updating is not supported for PA on platform";
                // The PA signals an unsupported platform with this fixed prefix; what follows the
                // prefix is logged as the platform name.
                var isRemoteUpdateBlocked = response.Message.StartsWith(unsupportedPrefix);
                if (isRemoteUpdateBlocked)
                {
                    var platformName = response.Message.TrimPrefix(unsupportedPrefix);
                    Log.Information(
                        "PA Id={PaId} remote update not supported on '{Platform}' for PA = {ResponseProtocolAdapterInternalId}",
                        protocolAdapter.Id,
                        platformName,
                        response.ProtocolAdapterInternalId);

                    isPermanentFailure = true;
                }

                // The count was already raised when the request was sent, so this compares the
                // attempts made so far against the limit.
                if (updateState.ProtocolAdapterUpdateAttemptCount >= MSParameterInfo.PaRemoteUpdateMaxAttempts)
                {
                    Log.Information(
                        "PA update won't retry as number of attempts exceeded the limit. Count = {UpdateStateProtocolAdapterUpdateAttemptCount}",
                        updateState.ProtocolAdapterUpdateAttemptCount);

                    isPermanentFailure = true;
                }

                // A permanent failure marks the state Failed and forces the PA to disconnect and
                // reconnect. It returns without a resend.
                if (isPermanentFailure)
                {
                    updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.Failed;

                    Log.Information(
                        "Forcefully disconnecting PA to initiate reconnect flow. PA's internal ID = ${ResponseProtocolAdapterInternalId}",
                        response.ProtocolAdapterInternalId);
                    communicationService.DisconnectProtocolAdapter(response.ProtocolAdapterInternalId);

                    return;
                }
            }

            // Each resend raises the attempt count again, so repeated failures reach the limit on
            // a later reply and become permanent.
            Log.Error(
                "Failed to remotely update PA Id={PaId}. Retrying. PA response: {ResponseMessage}, {ResponseMetadata}",
                protocolAdapter.Id,
                response.Message,
                response.Metadata);

            // Reuses the caller's context and waits for a semaphore slot like any other start.
            await StartRemoteUpdateAsync(context, protocolAdapter);
        }
    }

    /// <summary>
    /// Precondition failures come back as an error text instead of an exception. "Already up to
    /// date" returns the PA's own version, the other two return a null version. Success returns the
    /// server version, which is the version the PA is being moved to.
    /// </summary>
    public async Task<(ProductVersion currentVersion, string? error)> TryExecuteUserInitiatedActionAsync(ProtocolAdapter pa)
    {
        if (IsUpToDate(pa.Version))
        {
            Log.Information(
                "Can't update the PA remotely as it's already up to date. PA Id = {PaInternalId} PA version = {PaVersion}",
                pa.InternalId,
                pa.Version);
            return (new ProductVersion(pa.Version), "PA is already up to date");
        }

        if (!SupportsRemoteUpdates(pa.Version))
        {
            Log.Information(
                "Can't update the PA remotely as it does not support remote updates. PA Id = {PaInternalId} PA version = {PaVersion}",
                pa.InternalId,
                pa.Version);
            return (null!, "PA does not support remote updates. PA Version = " + pa.Version);
        }

        if (!pa.IsConnected)
        {
            Log.Information(
                "Can't update the PA remotely as it's not connected. PA Id = {PaInternalId} PA version = {PaVersion}",
                pa.InternalId,
                pa.Version);

            return (null!, "PA is not connected");
        }

        // Taken before the context is created, so at most four such contexts are open here at
        // once.
        await dbContextLock.WaitAsync();
        try
        {
            // A user request has no context of its own, so one is created and disposed within the
            // semaphore slot.
            using var userDbContext = msDbContextFactory.CreateNewApplicationDbContext();
            await StartRemoteUpdateInternalAsync(userDbContext, pa);

            var currentMsVersion = GetCurrentMsVersion(userDbContext);
            return (currentMsVersion, null);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occured during user initiated remote PA update");
            // Rethrows after logging, and the finally block still releases the slot.
            throw;
        }
        finally
        {
            dbContextLock.Release();
        }
    }

    /// <summary>
    /// Runs the start under the shared semaphore with the caller's context; errors are logged and
    /// rethrown.
    /// </summary>
    public async Task StartRemoteUpdateAsync(ApplicationDbContext context, ProtocolAdapter pa)
    {
        await dbContextLock.WaitAsync();

        try
        {
            await StartRemoteUpdateInternalAsync(context, pa);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occured during remote PA update");
            throw;
        }
        finally
        {
            dbContextLock.Release();
        }
    }

    /// <summary>
    /// Inputs are built first, so a missing installer, key or certificate throws before any state
    /// changes. If sending fails after that, the state is left PreparingForUpdate with its count
    /// raised until the stall check fails it. Throws KeyNotFoundException for a PA with no map
    /// entry.
    /// </summary>
    public async Task StartRemoteUpdateInternalAsync(ApplicationDbContext context, ProtocolAdapter pa)
    {
        Log.Information("Collecting remote PA update message content. PA Id = {PaId}", pa.Id);
        var actionInputs = await BuildActionInputsAsync(context, pa.RuntimeIdentifier);

        Log.Information("Updating PA on remote update started. PA Id = {PaId}", pa.Id);
        await UpdateProtocolAdapterInfoOnUpdateRequestedAsync(context, pa.Id);

        await SendProtocolAdapterRemoteUpdateActionAsync(pa, actionInputs);
    }

    /// <summary>
    /// Wraps the inputs in a low-priority action with a fresh request id, addressed to the PA by
    /// its internal id, and hands it to the transaction engine.
    /// </summary>
    private async Task SendProtocolAdapterRemoteUpdateActionAsync(
        ProtocolAdapter protocolAdapter,
        Dictionary<string, string> actionInputs)
    {
        Log.Information(
            "Constructing remote PA update action message. PA Id = {ProtocolAdapterId}",
            protocolAdapter.Id);

        var action = actionCreationService.CreateAction(
            "UpdatePAFromPortableInstaller",
             "Update PA From Portable Installer",
            actionInputs,
            Priorities.Low);

        var requestId = RequestIdHelper.GetNextRequestId();

        var invocation = new ProtocolAdapterActionInvocation
        {
            Action = action,
            RequestId = requestId,
            ProtocolAdapterId = protocolAdapter.InternalId,
            ActionTrackingInfo = new ActionTrackingInfo()
        };

        var message = new IncomingTransactionEngineMessage
        {
            ProtocolAdapterAction = invocation
        };

        Log.Information(
            "Sending remote PA update message. PA Id = {ProtocolAdapterId}",
            protocolAdapter.Id);

        await communicationService.SendMsgToTransactionEngineAsync(message, null);
    }

    /// <summary>
    /// Called when a PA reports its version. Id 0 or an empty version returns Unknown and leaves
    /// the map untouched. The same version, compared case-insensitively, keeps the existing state,
    /// including attempts and Failed. A different version replaces the state with a fresh one.
    /// Example: a Failed state for "2024.1.0.0" that then reports "2025.1.0.0" is reset.
    /// </summary>
    public ProtocolAdapterUpdateStatus OnPaVersionInformationReceived(int protocolAdapterId, string paVersion)
    {
        if (protocolAdapterId == 0 || string.IsNullOrEmpty(paVersion))
        {
            return ProtocolAdapterUpdateStatus.Unknown;
        }

        // Computed before the lookup but used only when a new state is created.
        var isUpToDate = IsUpToDate(paVersion);

        if (protocolAdapterIdUpdateStateMap.TryGetValue(protocolAdapterId, out var state) &&
            string.Equals(state.Version, paVersion, StringComparison.OrdinalIgnoreCase))
        {
            return state.ProtocolAdapterUpdateStatus;
        }

        var newState = new ProtocolAdapterUpdateState(protocolAdapterId, isUpToDate, paVersion);
        protocolAdapterIdUpdateStateMap[protocolAdapterId] = newState;

        return newState.ProtocolAdapterUpdateStatus;
    }

    /// <summary>
    /// Returns the tracked status if one exists. Otherwise it creates a state from the in-memory
    /// PA, or, for an unknown PA, works out a status from the given version without storing
    /// anything.
    /// </summary>
    public ProtocolAdapterUpdateStatus GetUpdateStatus(int protocolAdapterId, string version)
    {
        if (protocolAdapterIdUpdateStateMap.TryGetValue(protocolAdapterId, out var updateState))
        {
            return updateState.ProtocolAdapterUpdateStatus;
        }

        var pa = protocolAdapterInMemoryService.GetProtocolAdapterById(protocolAdapterId);
        if (pa != null)
        {
            // This might happen in situations when the PA has been abnormally disconnected. Init the state now.
            return OnPaVersionInformationReceived(protocolAdapterId, pa.Version);
        }

        // For an untracked PA a placeholder version containing letters reports NeedsUpdate,
        // because IsUpToDate returns false for it.
        if (!string.IsNullOrEmpty(version))
        {
            if (!IsUpToDate(version))
            {
                return ProtocolAdapterUpdateStatus.NeedsUpdate;
            }

            return ProtocolAdapterUpdateStatus.UpToDate;
        }

        return ProtocolAdapterUpdateStatus.Unknown;
    }

    /// <summary>
    /// PreparingForUpdate times out after a fixed 210 minutes from the request, and InProgress
    /// after a configured number of seconds from the confirmation. A timed-out state becomes Failed
    /// with its timestamp cleared, so the second check cannot match it on the same pass.
    /// </summary>
    public void SetStalledProcessedToFailed()
    {
        var portaPreparationTimeout = TimeSpan.FromMinutes(210);
        var paExecutionTimeout = TimeSpan.FromSeconds(MSParameterInfo.PaRemoteUpdateOverallTimeoutSeconds);

        foreach (var updateState in protocolAdapterIdUpdateStateMap.Values)
        {
            // A state without a timestamp yields null, and the lifted comparisons below are false
            // for null, so such states never time out.
            TimeSpan? timePassed = updateState.RemoteUpdateStartedTimestamp.HasValue
                ? DateTimeOffset.UtcNow - updateState.RemoteUpdateStartedTimestamp.Value
                : null;

            if (updateState.ProtocolAdapterUpdateStatus == ProtocolAdapterUpdateStatus.PreparingForUpdate &&
                timePassed > portaPreparationTimeout)
            {
                updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.Failed;
                updateState.RemoteUpdateStartedTimestamp = null;
                Log.Information(
                    "Remote PA update preparation timed out. PA Id={XProtocolAdapterId}, Time passed = {TimePassed}",
                    updateState.ProtocolAdapterId,
                    timePassed);
            }

            // PA execution timeout
            if (updateState.ProtocolAdapterUpdateStatus == ProtocolAdapterUpdateStatus.InProgress &&
                timePassed > paExecutionTimeout)
            {
                updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.Failed;
                updateState.RemoteUpdateStartedTimestamp = null;

                Log.Information(
                    "Remote PA update execution timed out. PA Id={XProtocolAdapterId}, Time passed = {TimePassed}",
                    updateState.ProtocolAdapterId,
                    timePassed);
            }
        }
    }

    /// <summary>
    /// Builds five string inputs: the installer reference, the encryption key, the Connect root
    /// certificate and its password, and the file store root certificate. They are checked in that
    /// order, and the first missing piece throws its own error code. File entries are
    /// JSON-serialized FileType values with the shared default options.
    /// </summary>
    private async Task<Dictionary<string, string>> BuildActionInputsAsync(
        ApplicationDbContext context,
        RuntimeIdentifier runtimeIdentifier)
    {
        Log.Information(
            "Verifying/uploading {Runtime} installer package file from ProtocolAdapterRemoteUpdateService",
            runtimeIdentifier);

        // Uploads the installer for this runtime if needed and returns its file store reference; a
        // null result or a missing URL stops the update.
        var installerPackageFileStore = await installerService.UploadAndGetNewInstallerFileAsync(runtimeIdentifier);

        if (string.IsNullOrEmpty(installerPackageFileStore?.Url))
        {
            throw new UnavailableServiceException(ErrorCode.PaRemoteUpdateFailedPortableFileStoreInstallerLinkInNotAvailable);
        }

        var encryptionKeyBase64 = await installerService.GetEncryptionKeyDecryptedBase64Async();

        if (string.IsNullOrEmpty(encryptionKeyBase64))
        {
            throw new InvalidArgumentException(ErrorCode.PaRemoteUpdateFailedEncryptionKeyNotAvailable, "EncryptionKey");
        }

        var (certificateBytes, password) = await certificateService.ExtractRootCertificateBytesAndPassAsync(context);

        if (certificateBytes is null || certificateBytes.Length == 0 || string.IsNullOrEmpty(password))
        {
            throw new InvalidArgumentException(ErrorCode.PaRemoteUpdateFailedConnectRootCertificateNotAvailable, "ConnectRootCertificate");
        }

        // The PA receives the certificate under this fixed file name together with its password.
        var connectRootFile = new FileType("system_root.pfx", "application/octet-stream", certificateBytes);

        var connectRootPasswordRaw = password;

        var fileStoreCertificateBytes = await fileStoreClient.GetFileStoreCertificateAsync();
        if (fileStoreCertificateBytes is null || fileStoreCertificateBytes.Length == 0)
        {
            throw new UnavailableServiceException(ErrorCode.PaRemoteUpdateFailedFileStoreRootCertificateNotAvailable);
        }

        var fsRootFile = new FileType("fs_root.pem", "application/octet-stream", fileStoreCertificateBytes);

        return new Dictionary<string, string>
        {
            { "InstallerPackage", JsonSerializer.Serialize(installerPackageFileStore, JsonSerializerUtilities.DefaultOptions) },
            { "EncryptionKey", encryptionKeyBase64 },
            { "ConnectRootCertificate", JsonSerializer.Serialize(connectRootFile, JsonSerializerUtilities.DefaultOptions) },
            { "ConnectRootCertificatePassword", connectRootPasswordRaw },
            { "FileStoreRootCertificate", JsonSerializer.Serialize(fsRootFile, JsonSerializerUtilities.DefaultOptions) }
        };
    }

    /// <summary>
    /// Clears all progress for a current PA: status UpToDate, zero attempts and no timestamp.
    /// </summary>
    private void ChangeProtocolAdapterOnUpdateSuccessful(int protocolAdapterId)
    {
        var updateState = protocolAdapterIdUpdateStateMap[protocolAdapterId];

        updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.UpToDate;
        updateState.ProtocolAdapterUpdateAttemptCount = 0;
        updateState.RemoteUpdateStartedTimestamp = null;
    }

    /// <summary>
    /// Marks the request in the state (PreparingForUpdate, one more attempt, start time now), then
    /// sets the PA disconnected in both the database and memory. The database update uses the
    /// caller's context.
    /// </summary>
    private async Task UpdateProtocolAdapterInfoOnUpdateRequestedAsync(ApplicationDbContext context, int protocolAdapterId)
    {
        var updateState = protocolAdapterIdUpdateStateMap[protocolAdapterId];
        updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.PreparingForUpdate;
        updateState.ProtocolAdapterUpdateAttemptCount++;
        updateState.RemoteUpdateStartedTimestamp = DateTimeOffset.UtcNow;

        await protocolAdaptersDatabaseService.SetPaStateDisconnectedAsync(context, protocolAdapterId);
        protocolAdapterInMemoryService.SetProtocolAdapterStatusDisconnected(protocolAdapterId);
    }

    /// <summary>
    /// Keeps the attempt count and only changes the phase and its start time.
    /// </summary>
    private void UpdateProtocolAdapterInfoOnUpdateStarted(int protocolAdapterId)
    {
        var updateState = protocolAdapterIdUpdateStateMap[protocolAdapterId];

        updateState.ProtocolAdapterUpdateStatus = ProtocolAdapterUpdateStatus.InProgress;
        updateState.RemoteUpdateStartedTimestamp = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Gives back the attempt only when the count is above 1. Example: 2 becomes 1, while 1 stays
    /// 1.
    /// </summary>
    private void AdjustAttemptCountOnUpdateAlreadyInProgress(int protocolAdapterId)
    {
        var updateState = protocolAdapterIdUpdateStateMap[protocolAdapterId];
        if (updateState.ProtocolAdapterUpdateAttemptCount > 1)
        {
            updateState.ProtocolAdapterUpdateAttemptCount--;
        }
    }
}
