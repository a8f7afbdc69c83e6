/*
 * Generates device certificates from templates, deploys them to devices as protocol-adapter
 * actions, and pushes root certificates to devices grouped by device type. Each public entry point
 * gets a device id tracker for its devices and does its work. In a finally block it then reports
 * CertificateDeploymentFailureUnreached, or a generation-phase code, for every id the tracker
 * still lists as not processed, so each device still gets an outcome after an early return or
 * exception. A deployment fetches the device's certificates, locks them, and checks their
 * file-store entries. It then matches them to the device type's semantic operations to build
 * exactly one action, marks it started, and sends it with a callback wired to
 * ActionResultCallbackRuleHandlerAsync. That handler writes the final status and, on success,
 * queues the certificate ids for deletion on a background queue. Init must supply the device
 * action firing service before any action is sent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.ActionQueue;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using SemanticParser = Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using Certificate = Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.Certificate;

/// <summary>
/// Implements IDisposable only to dispose the removal queue that the constructor creates.
/// </summary>
public class CertificateActionFiringService : ICertificateActionFiringService, IDisposable
{
    /// <summary>
    /// One static logger for all instances, tagged with this class as its source context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Receives certificate id lists from ActionResultCallbackRuleHandlerAsync after a successful
    /// deploy. The queue's delegate is RemoveCertificateOnSuccessfulDeploy, so the handler appends
    /// and moves on instead of awaiting the deletion.
    /// </summary>
    private readonly ActionQueueSingleActionAsync<IEnumerable<int>> removeCertificateOnSuccessfulDeployQueue;

    /// <summary>
    /// Only stores the injected services and creates the removal queue. The device action firing
    /// service is not injected here and arrives later through Init.
    /// </summary>
    public CertificateActionFiringService(ISemanticEngineService semanticEngineService,
        IActionCreationService actionCreationService, IDevicesDatabaseService deviceDatabaseService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService, ICertificateManagementService certificateManagementService,
        ICertificateDatabaseService certificateDatabaseService, IFileStoreClient fileStoreClient, IMsUrlService msUrlService,
        IUserRolesFilteringHelper userRolesFilteringHelper, IAuditLoggingService auditLoggingService,
        IActionResultTracker actionResultTracker, IMsDbContextFactory msDbContextFactory, IProtocolAdaptersService protocolAdaptersService)
    {
        SemanticEngineService = semanticEngineService;
        ActionCreationService = actionCreationService;
        DevicesDatabaseService = deviceDatabaseService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        CertificateManagementService = certificateManagementService;
        CertificateDatabaseService = certificateDatabaseService;
        FileStoreClient = fileStoreClient;
        MsUrlService = msUrlService;
        UserRolesFilteringHelper = userRolesFilteringHelper;
        AuditLoggingService = auditLoggingService;
        ActionResultTracker = actionResultTracker;
        MsDbContextFactory = msDbContextFactory;
        ProtocolAdaptersService = protocolAdaptersService;
        // Binds the queue to RemoveCertificateOnSuccessfulDeploy; Dispose releases it.
        removeCertificateOnSuccessfulDeployQueue = new ActionQueueSingleActionAsync<IEnumerable<int>>(RemoveCertificateOnSuccessfulDeploy);
    }

    /// <summary>
    /// Must be called after construction and before any send. SendDeviceActionToPAAsync calls
    /// through this property, which otherwise holds null.
    /// </summary>
    public void Init(IDeviceActionFiringService deviceActionFiringService)
        => DeviceActionFiringService = deviceActionFiringService;

    /// <summary>
    /// Set only by Init; the null! initializer means nothing checks it before use.
    /// </summary>
    private IDeviceActionFiringService DeviceActionFiringService { get; set; } = null!;

    private ISemanticEngineService SemanticEngineService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IActionCreationService ActionCreationService { get; }

    private IDevicesDatabaseService DevicesDatabaseService { get; }

    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

    private ICertificateManagementService CertificateManagementService { get; }

    private ICertificateDatabaseService CertificateDatabaseService { get; }

    private IFileStoreClient FileStoreClient { get; }

    private IMsUrlService MsUrlService { get; }

    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    private IAuditLoggingService AuditLoggingService { get; }

    private IActionResultTracker ActionResultTracker { get; set; }

    private IMsDbContextFactory MsDbContextFactory { get; set; }

    /// <summary>
    /// Takes the certificate category from the action's CertificateCategoryId input. Only the first
    /// value is read, parsed case-insensitively against CertificateCategory. A missing input, a
    /// blank value or an unparsable name leaves the category null, and the internal method then
    /// uses CertificateCategory.Other.
    /// </summary>
    public async Task<bool> TriggerCertificateDeployActionAsync(ApplicationDbContext context, Action action,
        IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId,
        string thumbprint = null)
    {
        // The tracker starts with every device id. Final results delivered later remove ids from
        // it, and the finally block reports whatever is left.
        var idTracker = ActionResultTracker.GetTracker(devices?.Select(x => x.Id));
        CertificateCategory? certificateCategory = null;
        // The null checks let an action without inputs fall through to the null category instead
        // of throwing.
        if (action?.Inputs != null && action.Inputs.TryGetValue(GlobalConstants.CertificateCategoryId, out var input))
        {
            var inputValue = input?.Values?.Value?.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(inputValue) &&
                Enum.TryParse(inputValue, true, out CertificateCategory categoryValue))
            {
                certificateCategory = categoryValue;
            }
        }

        try
        {
            return await TriggerCertificateDeployActionInternalAsync(context, certificateCategory,
                devices, idTracker, callback, ruleId, collectData, userId, thumbprint);
        }
        finally
        {
            // Runs even after an exception in the internal method. Every device not yet given a
            // final result gets a DeploymentFailure with CertificateDeploymentFailureUnreached.
            var failureResult = new CertificateProcessingResult(WebEntities.ErrorCode.CertificateDeploymentFailureUnreached,
                DeploymentStatus.DeploymentFailed, string.Empty, null, null, null);
            await DeliverActionResultAsync(callback, idTracker.NotProcessedIds, idTracker,
                CertificateProcessingState.DeploymentFailure, failureResult);
        }
    }

    /// <summary>
    /// Same flow as the action-based overload, with the category given directly; a null category
    /// again becomes Other.
    /// </summary>
    public async Task<bool> TriggerCertificateDeployActionAsync(ApplicationDbContext context,
        CertificateCategory? certificateCategory, IEnumerable<IDevice> devices, ActionResultCallback callback,
        int? ruleId, bool collectData, int? userId, string thumbprint = null)
    {
        // Each call builds its own tracker, so results from separate calls don't mix.
        var idTracker = ActionResultTracker.GetTracker(devices?.Select(x => x.Id));
        try
        {
            return await TriggerCertificateDeployActionInternalAsync(context, certificateCategory,
                devices, idTracker, callback, ruleId, collectData, userId, thumbprint);
        }
        finally
        {
            // Reports the devices the internal run never reached or reported as failed
            // deployments.
            var failureResult = new CertificateProcessingResult(WebEntities.ErrorCode.CertificateDeploymentFailureUnreached,
                DeploymentStatus.DeploymentFailed, string.Empty, null, null, null);

            await DeliverActionResultAsync(callback, idTracker.NotProcessedIds, idTracker,
                CertificateProcessingState.DeploymentFailure, failureResult);
        }
    }

    /// <summary>
    /// Deploys certificates one device at a time. A per-device problem is reported through the
    /// callback and the loop moves on to the next device. certTemplateId and caTemplateId come only
    /// from the generate-and-deploy path and are copied into the results and the subscribed
    /// callback.
    /// </summary>
    private async Task<bool> TriggerCertificateDeployActionInternalAsync(ApplicationDbContext context,
        CertificateCategory? certificateCategory, IEnumerable<IDevice> devices, IDeviceIdTracker idTracker,
        ActionResultCallback callback, int? ruleId, bool collectData, int? userId, string thumbprint, int? certTemplateId = null, int? caTemplateId = null)
    {
        // A null category is treated as Other, so the filter below always compares against a
        // concrete value.
        certificateCategory ??= CertificateCategory.Other;

        foreach (var device in devices)
        {
            Log.Debug("Initiating certificate deploy action for device {DeviceId} and {DeviceName}", device.Id, device.Name);
            // The fetch is narrowed by thumbprint when one is given, which the generate-and-deploy
            // path does to pick only the new certificate. Renewed certificates and those of other
            // categories are then dropped.
            var deviceCertificates = CertificateManagementService
                .FetchDeviceCertificatesForDeployment(context, device.Id, thumbprint)?
                .Where(x => !x.IsRenewed && x.Category == certificateCategory).ToList();

            // A null or empty list gives a final DeploymentFailure with
            // NoCertificatesAvailableForDeployment for this device only; the remaining devices are
            // still processed.
            if (deviceCertificates is null || !deviceCertificates.Any())
            {
                var errorMsg =
                    $"Could not deploy certificate for device {device.Id} as it does not have any certificates generated to be deployed";
                Log.Error(errorMsg);
                var result = new CertificateProcessingResult(WebEntities.ErrorCode.NoCertificatesAvailableForDeployment,
                    DeploymentStatus.DeploymentFailed, errorMsg, deviceCertificates?.Select(x => x.Id), null, null);
                await DeliverActionResultAsync(callback, device.Id, idTracker, CertificateProcessingState.DeploymentFailure, result);
                continue;
            }

            // Maps certificate id to the inputs needed to build the deploy action. It also lists
            // the certificates that passed verification, whose locks the finally block releases.
            Dictionary<int, CertificateDeployTemplate> certificateDeployTemplateDict = new();
            // Records every lock taken, including locks on certificates that failed file
            // verification and never reach the dictionary. This lets the finally block release
            // those as well.
            var lockedCertificateIds = new List<int>();
            try
            {
                // After the first failing certificate, the remaining ones are skipped without
                // being locked, and no action is sent for this device.
                var failed = false;
                foreach (var deviceCertificate in deviceCertificates)
                {
                    if (failed)
                    {
                        continue;
                    }

                    Log.Debug("Initiating certificate deployment for device {DeviceId} and category {DeviceCertificateCategory}",
                        device.Id, deviceCertificate.Category);

                    // A false return means another process holds the lock. The error is saved on
                    // the certificate, the device gets a final failure, and nothing is deployed
                    // for it.
                    if (!CertificateManagementService.LockCertificate(deviceCertificate.Id))
                    {
                        var errorText =
                            $"Certificate deployment of certificateID: {deviceCertificate.Id}, deviceId: {device.Id} is already in progress by another process";
                        await HandleErrorForDeviceCertificateDeploymentAsync(context, callback,
                            WebEntities.ErrorCode.CertificateOperationInProgress, device, deviceCertificate, idTracker, errorText);
                        failed = true;
                        continue;
                    }

                    lockedCertificateIds.Add(deviceCertificate.Id);
                    Log.Debug("Lock acquired for device {DeviceId}, certificateId: {DeviceCertificateId}", device.Id, deviceCertificate.Id);

                    // For PKCS12 the key is inside the certificate file, so no key file is looked
                    // up and keyFsType stays null.
                    var keyFileStoreToken = deviceCertificate.KeyFileTokenInFileStore;
                    var certFsType = await FileStoreClient.GetFileInfoByTokenAsync(
                        deviceCertificate.CertificateFileTokenInFileStore, true);
                    FileStoreType keyFsType = null;
                    if (deviceCertificate.Format != CertificateFormat.PKCS12)
                    {
                        keyFsType = await FileStoreClient.GetFileInfoByTokenAsync(keyFileStoreToken, false);
                    }

                    // Returns an error code and message when a file-store entry is missing,
                    // removed or not valid certificate data, and null otherwise.
                    var (errorCode, errorMessage) = await VerifyDeployActionInputFileAvailabilityAsync(context, idTracker, callback, ruleId, userId, certFsType, keyFsType, device, deviceCertificate);
                    if (errorCode.HasValue)
                    {
                        await HandleErrorForDeviceCertificateDeploymentAsync(context, callback, errorCode.Value, device, deviceCertificate,
                            idTracker, errorMessage);
                        failed = true;
                        continue;
                    }
                    // Add throws if the same certificate id appeared twice in the fetched list.
                    certificateDeployTemplateDict.Add(deviceCertificate.Id, new CertificateDeployTemplate
                    {
                        CertificateCategory = deviceCertificate.Category,
                        FileStoreType = certFsType,
                        KeyFileStoreType = keyFsType
                    });
                }

                // Continuing from inside the try still runs the finally block, so the locks taken
                // for this device are released.
                if (failed)
                {
                    continue;
                }

                // Returns null when the device type or protocol is unknown or no operation
                // matches; the count then becomes 0.
                var certificateDeployActions = await CreateCertificateDeploymentActionAsync(device, certificateDeployTemplateDict);
                var count = certificateDeployActions?.Count ?? 0;

                // Exactly one action must cover the certificates. With 0 the device has no
                // operation that fits the category. With 2 or more, the certificates matched
                // several separate operations, for example a certificate and a key that two
                // different actions accept. In both cases the error is saved on every fetched
                // certificate and the device gets a final failure.
                if (count != 1)
                {
                    // Category names are shown with underscores turned into spaces for the stored
                    // error message.
                    var certificateCategoriesJoin = string.Join(",", certificateDeployTemplateDict.Values.Select(x => x.CertificateCategory.ToString().Replace('_', ' ')));
                    string message = count == 0
                        ? $"Could not deploy certificate for device '{device.Name}' as it does not have a valid deployment action for certificate category " +
                          certificateCategoriesJoin
                        : $"Could not deploy certificate for device '{device.Name}' as it requires more than one action (certificate category: {certificateCategoriesJoin})";
                    Log.Warning(message);
                    await CertificateManagementService
                        .SetCertificateErrorMessageAsync(context, deviceCertificates.Select(c => c.Id), message);

                    var result = new CertificateProcessingResult(WebEntities.ErrorCode.InvalidCertificateCategoriesForDeployment,
                        DeploymentStatus.DeploymentFailed, message, deviceCertificates.Select(c => c.Id), certTemplateId, caTemplateId);
                    await DeliverActionResultAsync(callback, device.Id, idTracker, CertificateProcessingState.DeploymentFailure, result);
                }
                else
                {
                    // The builder's certificate id list is used from here on, not the dictionary
                    // keys. It holds the certificates the single action actually carries.
                    var certificateDeployment = certificateDeployActions.First();
                    var certificateIdList = certificateDeployment.CertificateIds;

                    // Marks the certificates as DeploymentStarted before sending. The result
                    // handler later moves them to Deployed or DeploymentFailed.
                    await CertificateManagementService.UpdateDeploymentStatusAsync(context,
                        device.Id, certificateIdList, DeploymentStatus.DeploymentStarted, null);

                    // Wraps the callback so the device's final response runs
                    // ActionResultCallbackRuleHandlerAsync, carrying the certificate ids and
                    // template ids with it.
                    var subscribedCallback =
                        SubscribeToProcessCertificateListIsDeployed(callback, device.Id, certificateIdList,
                            certTemplateId, caTemplateId);
                    // Sending removes the device from the tracker's not-processed list, so the
                    // outer finally does not report it as unreached. Its outcome comes through the
                    // subscribed callback instead.
                    await SendDeviceActionToPAAsync(context, certificateDeployment.Action,
                        new List<int> { device.Id }, idTracker, ruleId, collectData, userId, false, false, subscribedCallback);
                }

            }
            finally
            {
                // Locks are released as soon as the send returns. They cover building and sending
                // the action, not the wait for the device's reply.
                foreach (var (certificateId, _) in certificateDeployTemplateDict)
                {
                    CertificateManagementService.UnlockCertificate(certificateId);
                    Log.Debug("Lock released for device {DeviceId}, certificateId: {Key}", device.Id, certificateId);
                }

                // Releases locks on certificates that were locked but never added to the
                // dictionary; the filter keeps dictionary entries from being unlocked twice.
                foreach (var lockedCertificateId in lockedCertificateIds.Where(lockedCertificateId => !certificateDeployTemplateDict.ContainsKey(lockedCertificateId)))
                {
                    CertificateManagementService.UnlockCertificate(lockedCertificateId);
                    Log.Debug("Lock released for device {DeviceId}, certificateId: {LockedCertificateId}",
                        device.Id, lockedCertificateId);
                }
            }
        }

        // Returns true whenever the loop ends, even if every device failed; per-device failures go
        // only through the callback.
        return true;
    }

    /// <summary>
    /// For PEM and other non-PKCS12 formats, three things must hold. The certificate entry exists,
    /// neither the certificate nor the key entry is removed, and the certificate entry is flagged
    /// as X509 certificate data. For PKCS12 only the certificate entry has to exist. Success
    /// returns (null, null).
    /// </summary>
    private async Task<(ErrorCode? ErrorCode, string errorMessage)> VerifyDeployActionInputFileAvailabilityAsync(ApplicationDbContext context,
        IDeviceIdTracker idTracker, ActionResultCallback callback, int? ruleId, int? userId, FileStoreType certFsType, FileStoreType keyFsType,
        IDevice device, Certificate deviceCertificate)
    {
        // True when the file store returned info for the certificate token.
        var certFile = certFsType != null ? true : false;

        // Starts as true so a PKCS12 certificate can never fail for key reasons.
        var keyFile = true;
        if (deviceCertificate.Format != CertificateFormat.PKCS12)
        {
            keyFile = certFsType != null && certFsType.IsRemoved == false && keyFsType != null && keyFsType.IsRemoved == false;
            var certFileIsValid = certFsType != null && certFsType.IsX509CertificateData == CertificateFileCheckResult.IsCertificate;

            if (certFile && keyFile && certFileIsValid)
            {
                return (null, null);
            }
        }
        else
        {
            if (certFile)
            {
                return (null, null);
            }
        }

        // The reason is chosen in order: a missing certificate entry first, then a missing or
        // removed file, and otherwise invalid certificate data. For example, a PEM certificate
        // whose files both exist and are not removed but whose data check is not IsCertificate
        // gets InvalidCertificateFile.
        var errorCode = ErrorCode.ActionInputFileStoreFileUnavailable;
        string errorMsgReason;
        if (!certFile)
        {
            errorMsgReason = "File store file not found. File was removed or the action input is corrupted";
        }
        else if (!keyFile)
        {
            errorMsgReason = "File store file removed";
        }
        else
        {
            errorMsgReason =
                "The certificate file you are trying to upload is not valid. Please ensure you are using a proper certificate file";
            errorCode = WebEntities.ErrorCode.InvalidCertificateFile;
        }

        // Every reason goes out with the same prefix; the caller logs it, stores it on the
        // certificate and sends it in the result.
        var message = "Could not deploy certificate: " + errorMsgReason;

        return (errorCode, message);
    }

    /// <summary>
    /// Tries every relevant semantic operation of the device type against the verified certificates
    /// and builds one action per operation that matches. It returns null rather than an empty list
    /// when the device type or protocol is unknown or nothing matches, and the caller reads null as
    /// a count of 0.
    /// </summary>
    private async Task<List<CertificateDeploymentActions>> CreateCertificateDeploymentActionAsync(
        IDevice device, Dictionary<int, CertificateDeployTemplate> certificateDeployList)
    {
        var results = new List<CertificateDeploymentActions>();
        var deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
        var deviceProtocol = ProtocolAdaptersService.GetProtocolById(device.ProtocolId);

        if (deviceType == null || deviceProtocol == null)
        {
            Log.Error("DeviceType or Protocol is null for device {DeviceId}", device.Id);
            return null;
        }

        // Only operations visible for this device type and protocol that take a certificate, key
        // or PKCS12 input are considered.
        var relevantSemanticOperations = GetRelevantSemanticOperations(deviceType, deviceProtocol);

        foreach (var semanticEntityOperation in relevantSemanticOperations)
        {
            // The builder maps the operation's inputs onto the certificate templates and uses the
            // file-store download delegate to fetch file bytes. It returns whether everything
            // needed was found and which certificate ids it used.
            var (matched, inputValuesDict, optionalArgsDict, certificateIds) = await CertificateActionBuilder
                .BuildInputsForOperationAsync(semanticEntityOperation, certificateDeployList,
                    FileStoreClient.DownloadFileBytesAsync);

            // Every matching operation adds an action, so a device type with two fitting
            // operations yields two actions and the caller rejects the deployment.
            if (matched)
            {
                var action = ActionCreationService.CreateAction(semanticEntityOperation.Operation,
                    inputValuesDict, optionalArgsDict);

                var certificateDeploymentActions = new CertificateDeploymentActions
                { Action = action, CertificateIds = certificateIds };

                results.Add(certificateDeploymentActions);
            }
        }

        if (!results.Any())
        {
            Log.Error("The {DeviceId} does not have any certificate action for the provided certificate categories{Join}",
                device.Id, string.Join(",", certificateDeployList.Values.Select(x => x.CertificateCategory))
            );
            return null;
        }
        return results;
    }

    /// <summary>
    /// Resolves the certificate template and its CA template from the action input, generates a
    /// certificate per device and, when deploy is true, deploys each one. errorCode and step record
    /// which phase was reached, so the finally block reports leftover devices with the matching
    /// failure state and code.
    /// </summary>
    public async Task<bool> InvokeGenerateAndDeploymentCertificateAsync(ApplicationDbContext context,
        IEnumerable<IDevice> devices, Action action, ActionResultCallback callback,
        int? ruleId, bool collectData, bool deploy, int? userId = null)
    {
        var idTracker = ActionResultTracker.GetTracker(devices?.Select(x => x.Id));
        // Until both templates are resolved, devices not yet reported count as generation
        // failures.
        var errorCode = WebEntities.ErrorCode.CertificateGenerationFailureUnreached;
        var step = CertificateProcessingStep.Generation;
        try
        {
            // Stays -1 when the input exists but its first value is null, and goes to the template
            // lookup as -1.
            var certTemplateId = -1;
            Dratavo.Connect.ProtocolDefinitions.Models.Actions.ActionInput inputValue = null;
            // A null action leaves inputValue null and takes the error path below.
            action?.Inputs.TryGetValue(GlobalConstants.CertificateTemplateId, out inputValue);

            // With no template id input, all devices get a final GenerationFailure and nothing is
            // generated.
            if (inputValue == null)
            {
                await HandleErrorForInvalidCertificateTemplateIdAsync(callback, WebEntities.ErrorCode.NullCertificateTemplateId,
                    devices, idTracker, userId, ruleId);
                return false;
            }

            var cert = inputValue.Values.Value.FirstOrDefault();
            // A value that is not an integer is reported with the same NullCertificateTemplateId
            // code as a missing input.
            if (cert != null && !int.TryParse(cert, out certTemplateId))
            {
                await HandleErrorForInvalidCertificateTemplateIdAsync(callback, WebEntities.ErrorCode.NullCertificateTemplateId,
                    devices, idTracker, userId, ruleId);
                return false;
            }

            // Resolving the template also updates its last-used marker.
            var certTemplate = await CertificateManagementService
                .GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(context, certTemplateId)
                .ConfigureAwait(false);

            if (certTemplate == null)
            {
                await HandleErrorForInvalidCertificateTemplateIdAsync(callback, WebEntities.ErrorCode.CertificateTemplateNotFound,
                    devices, idTracker, userId, ruleId);
                return false;
            }

            var caTemplate = await CertificateManagementService
                .GetCATemplateByIdAsync(context, certTemplate.CaTemplateId, false).ConfigureAwait(false);

            if (caTemplate == null)
            {
                await HandleErrorForInvalidCertificateTemplateIdAsync(callback, WebEntities.ErrorCode.CATemplateNotFound,
                    devices, idTracker, userId, ruleId);
                return false;
            }

            // Both templates are known, so from here any device left unreported counts as a
            // deployment failure.
            errorCode = WebEntities.ErrorCode.CertificateDeploymentFailureUnreached;
            step = CertificateProcessingStep.Deployment;

            // One record per device, all sharing the same two templates; generation writes its
            // certificate or exception back into each record.
            List<CertificateGenerationData> generationData = devices.Select(device => new CertificateGenerationData
            {
                Device = device,
                CaTemplate = caTemplate,
                CertTemplate = certTemplate
            }).ToList();

            // Passes saveChanges false; the context is saved just after this call instead.
            await InvokeGenerateAndDeploymentCertificateInternalAsync(context, generationData,
                idTracker, callback, ruleId, collectData, deploy, userId, false).ConfigureAwait(false);
            await context.SaveChangesAsync().ConfigureAwait(false);
            return true;
        }
        finally
        {
            var state = step == CertificateProcessingStep.Generation
                ? CertificateProcessingState.GenerationFailure
                : CertificateProcessingState.DeploymentFailure;
            var result = new CertificateProcessingResult(errorCode, DeploymentStatus.DeploymentFailed, string.Empty, null,
                null, null);
            await DeliverActionResultAsync(callback, idTracker.NotProcessedIds, idTracker, state, result);
        }
    }

    /// <summary>
    /// Groups devices by device type to pick one certificate format per group, then generates
    /// certificates in parallel batches. It reports each failed generation, saves the metadata of
    /// successful ones one at a time and reports them. When deploy is true it saves the context and
    /// deploys each new certificate by its thumbprint.
    /// </summary>
    private async Task InvokeGenerateAndDeploymentCertificateInternalAsync(ApplicationDbContext context,
        List<CertificateGenerationData> generationData, IDeviceIdTracker idTracker,
        ActionResultCallback callback, int? ruleId, bool collectData, bool deploy, int? userId, bool saveChanges)
    {
        IEnumerable<IGrouping<int?, CertificateGenerationData>> allGenerations =
            generationData.GroupBy(x => x.Device.DeviceTypeId);

        foreach (var generationsPerDeviceType in allGenerations)
        {
            // all generations in a given group share a device type, so the format is determined per (device type, category) pair
            var format = generationsPerDeviceType.Key.HasValue
                ? GetCertificateFormatForDeviceType(generationsPerDeviceType.Key.Value, generationsPerDeviceType.First().CertTemplate.CertificateCategory)
                : CertificateFormat.PEM;

            // generating certificates only up to MSParameterInfo.CertificateAutoRenewalParallelRenew device per batch
            var batches = BatchingHelper.SliceBatches(generationsPerDeviceType, MSParameterInfo.CertificateAutoRenewalParallelRenew);
            // Each batch is awaited before the next starts. With a limit of 10, for example, 25
            // devices of one type run as 10, 10 and 5.
            foreach (var batch in batches)
            {
                // GenerateCertificateInternalAsync catches its own exceptions into the record, so
                // one failing device does not fault WhenAll or stop the batch.
                await Task.WhenAll(batch.Select(data =>
                    GenerateCertificateInternalAsync(data, userId, format))
                ).ConfigureAwait(false);
            }
        }

        // A record failed if no certificate came back or an exception was recorded.
        var failedGenerations = generationData.Where(x => x.GeneratedCertificate == null || x.Exception != null);
        foreach (var generation in failedGenerations)
        {
            // Exceptions derived from BaseException keep their own error code; any other failure
            // is reported as CertificateGenerationFailure.
            var errorCode = generation.Exception is BaseException baseException
                ? baseException.ErrorCode
                : WebEntities.ErrorCode.CertificateGenerationFailure;
            await HandleErrorForCertificateGenerationAsync(callback, errorCode, generation.CertTemplate.Id,
                generation.Device, idTracker, userId, ruleId);
        }

        // Save certificate metadata sequentially to avoid EF Core concurrency issues with context.Add()
        var successGenerations =
            generationData.Where(x => x.GeneratedCertificate != null).ToList();

        var deploymentExclusions = new List<int>();
        var reportSuccessGenerations = new List<int>();

        // Runs one device at a time because every call adds an entity to the same context.
        foreach (var success in successGenerations)
        {
            // Links the template to the certificate entity before it is stored.
            success.GeneratedCertificate.CertificateDatabaseEntity.CertificateTemplate = success.CertTemplate;
            var (databaseEntity, error) = await CertificateManagementService
                .AddCertificateMetadataAsync(context, success.GeneratedCertificate.CertificateDatabaseEntity, success.Device);
            success.GeneratedCertificate.CertificateDatabaseEntity = databaseEntity;

            // A metadata error is reported as a final generation failure for that device.
            if (error != null)
            {
                await HandleErrorForCertificateGenerationAsync(callback, error.Value, success.CertTemplate.Id,
                    success.Device, idTracker, userId, ruleId);
                deploymentExclusions.Add(success.Device.Id);
            }
            else
            {
                reportSuccessGenerations.Add(success.Device.Id);
                // The generation success is final only when no deployment follows. With deploy
                // true the device stays in the tracker until its deployment reports a result.
                var state = new CertificateProcessingState(CertificateProcessingStep.Generation,
                    !deploy, true, true, false);
                var result = new CertificateProcessingResult(null,
                    null, null, new[] { databaseEntity.Id }, success.CertTemplate?.Id, success.CaTemplate?.Id);
                await DeliverActionResultAsync(callback, success.Device.Id, idTracker,
                    state, result);
            }
        }

        // Saving first lets the deploy step fetch the newly stored certificates by thumbprint.
        if (deploy)
        {
            await context.SaveChangesAsync().ConfigureAwait(false);

            foreach (var success in successGenerations)
            {
                try
                {
                    var deviceCategory = success.GeneratedCertificate.CertificateDatabaseEntity.Category;
                    var thumbprint = success.GeneratedCertificate.CertificateDatabaseEntity.Thumbprint;
                    var certTemplateId = success.CertTemplate.Id;
                    var caTemplateId = success.CaTemplate.Id;

                    // The new certificate's category and thumbprint restrict the deployment to
                    // exactly that certificate. The template ids are attached to its results.
                    await TriggerCertificateDeployActionInternalAsync(context, deviceCategory,
                        new List<IDevice> { success.Device }, idTracker, callback, ruleId, collectData, userId, thumbprint,
                        certTemplateId, caTemplateId).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    var errorCode = WebEntities.ErrorCode.CertificateGenerationFailure;
                    // Only these three exception types supply their own error code; all others
                    // keep CertificateGenerationFailure.
                    if (e is EntityNotFoundException or FailedServiceCallException or InvalidArgumentException)
                    {
                        var baseEx = (BaseException)e;
                        errorCode = baseEx.ErrorCode;
                    }
                    await CertificateManagementService.SetCertificateErrorMessageAsync(context,
                        new[] { success.GeneratedCertificate.CertificateDatabaseEntity.Id },
                        "Fail to deploy: " + e.Message, saveChanges);
                    await HandleErrorForCertificateGenerationAsync(callback, errorCode, success.CertTemplate.Id,
                        success.Device, idTracker, userId, ruleId);
                }
            }
        }
    }

    /// <summary>
    /// Looks only at the device profile actions flagged as GenerateCertificate that have a
    /// certificate input, and collects the semantic types of all their inputs. The first input that
    /// is a PEM or PKCS12 type for the category decides the format; if none is found it logs a
    /// warning and uses PEM.
    /// </summary>
    private CertificateFormat GetCertificateFormatForDeviceType(int deviceTypeId, CertificateCategory category)
    {
        IEnumerable<SemanticParser.ArgSemanticType?> args = DeviceTypesInMemoryService.GetDeviceProfileActions(deviceTypeId)
            .Where(a => a.ActionSemanticType.HasFlag(SemanticParser.ActionSemanticType.GenerateCertificate))
            .Where(x => x.Inputs.Values.Any(a =>
                SemanticParser.ArgSemanticTypeHelper.IsForCertificates(a.ArgSemanticType)))
            .SelectMany(x => x.Inputs.Values.Select(a => a.ArgSemanticType));

        // The order of actions and inputs decides when both a PEM and a PKCS12 input fit the
        // category.
        foreach (var arg in args)
        {
            if (SemanticParser.ArgSemanticTypeHelper.IsForPemCertificate(arg) && ArgSemanticTypeIsForCertificateCategory(arg, category))
            {
                return CertificateFormat.PEM;
            }

            if (SemanticParser.ArgSemanticTypeHelper.IsForPKCS12Certificate(arg) && ArgSemanticTypeIsForCertificateCategory(arg, category))
            {
                return CertificateFormat.PKCS12;
            }
        }

        Log.Warning(
            "Could not find semantic type for certificate generation format for device type id {DeviceTypeId} and category {S}. Defaulting to PEM",
            deviceTypeId, category.ToString());
        return CertificateFormat.PEM;
    }

    /// <summary>
    /// Generates one certificate for one active device and stores its metadata. Failures are thrown
    /// as exceptions instead of being sent through a callback, and nothing is deployed.
    /// </summary>
    public async Task<GeneratedCertificate> GenerateCertificateAsync(ApplicationDbContext context,
        int deviceId, int certTemplateId, int? userId)
    {
        // The caller must have device action permission for this device, or an
        // UnauthorizedAccessException with DeviceActionInsufficientUserPermissions is thrown
        // before any lookup.
        if (!await UserHasPermissionToGenerateDeployOrRenewCertificates(context, deviceId))
        {
            throw new ErrorHandling.Exceptions.UnauthorizedAccessException(WebEntities.ErrorCode.DeviceActionInsufficientUserPermissions,
                "User does not have sufficient device action permissions to generate device certificates");
        }

        Log.Information("Start generating certificate from certificate template {CertTemplateId} by user {UserId}", certTemplateId, userId);
        var certTemplate = await CertificateManagementService
            .GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(context, certTemplateId).ConfigureAwait(false);
        if (certTemplate == null)
        {
            Log.Error("Certificate Template Id {CertTemplateId} does not exist in db and cannot be fetched", certTemplateId);
            throw new EntityNotFoundException(WebEntities.ErrorCode.CertificateTemplateNotFound, certTemplateId);
        }

        var caTemplate = await CertificateManagementService.GetCATemplateByIdAsync(context, certTemplate.CaTemplateId, true);

        // Only active devices are accepted; an unknown or inactive id throws NotFoundDevice.
        var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
        if (device == null)
        {
            Log.Error("Active device was not found with Id {DeviceId}", deviceId);
            throw new EntityNotFoundException(WebEntities.ErrorCode.NotFoundDevice, deviceId);
        }

        // The format comes from the device's visible actions for the template's category: PKCS12
        // when any of them takes a PKCS12 input for it, PEM otherwise.
        CertificateFormat format = DetermineCertificateFormat(device, certTemplate.CertificateCategory);

        var generationData = new CertificateGenerationData
        {
            Device = device,
            CaTemplate = caTemplate,
            CertTemplate = certTemplate
        };
        await GenerateCertificateInternalAsync(generationData, userId, format).ConfigureAwait(false);

        // An exception caught during generation is rethrown here, so the caller sees the original
        // failure.
        if (generationData.Exception != null)
        {
            throw generationData.Exception;
        }

        // A result without a database entity is treated as a CA failure.
        if (generationData.GeneratedCertificate?.CertificateDatabaseEntity == null)
        {
            throw new FailedServiceCallException(WebEntities.ErrorCode.FailToGetCertificateFromCA,
                "Failed to get certificate from CA");
        }

        // Only the error part is used; the stored entity is not read back here.
        var (_, error) = await CertificateManagementService
            .AddCertificateMetadataAsync(context, generationData.GeneratedCertificate.CertificateDatabaseEntity,
                generationData.Device);

        if (error is not null)
        {
            throw new FailedServiceCallException(error.Value, $"Failed to save certificate metadata: {error}");
        }

        // Audit logging
        AuditLoggingService.DevicesGenerateCertificate(device.Id, device.Name,
            generationData.GeneratedCertificate.CertificateDatabaseEntity.Id, certTemplate.Id, caTemplate.Id, false, userId);

        // Returns the generated certificate after its metadata has been added and the generation
        // audited.
        return generationData.GeneratedCertificate;
    }

    /// <summary>
    /// Never throws for a failure of the certificate request itself. The certificate or the
    /// exception is written into the record, which is returned for convenience.
    /// </summary>
    private async Task<CertificateGenerationData> GenerateCertificateInternalAsync(
        CertificateGenerationData data, int? userId, CertificateFormat certificateFormat)
    {
        Log.Information("Start generating certificate from certificate template {CertTemplateId} by user {UserId}", data.CertTemplate.Id, userId);

        try
        {
            // Each certificate request is cancelled after five minutes.
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5));
            data.GeneratedCertificate =
                await CertificateManagementService.GetCertificateAsync(data.Device.Id, data.CaTemplate,
                    data.CertTemplate, null, cancellationTokenSource.Token, certificateFormat).ConfigureAwait(false);

            // A null certificate without an exception still counts as a failure, so the callers
            // only need to check for a null certificate or a recorded exception.
            if (data.GeneratedCertificate == null)
            {
                data.Exception = new FailedServiceCallException(WebEntities.ErrorCode.FailToGetCertificateFromCA,
                    "Failed to get certificate from CA");
            }
        }
        catch (Exception e)
        {
            data.Exception = e;
        }

        return data;
    }

    /// <summary>
    /// Sends the file store's root certificate to devices. The bytes are wrapped once as a FileType
    /// named cacert.pem, then one action per device type is built for the
    /// Connect_FileStore_Server_Root_PushFile input and sent to all devices of that type. The
    /// manual path is audited.
    /// </summary>
    public async Task<bool> TriggerPushFileStoreRootCertificateActionAsync(ApplicationDbContext context,
        IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId)
    {
        var idTracker = ActionResultTracker.GetTracker(devices?.Select(x => x.Id));
        try
        {
            // Every device must have a DeviceTypeId; a null one throws while grouping, and the
            // finally block then reports the devices as unreached.
            Dictionary<int, List<IDevice>> devicesGroupedByType = GetDevicesGroupedByType(devices);

            // Getting the root certificate and building a FileType typed object
            var rootCAAsByteArray = await FileStoreClient.GetFileStoreCertificateAsync().ConfigureAwait(false);
            // Without the certificate bytes no action can be built, so every device gets a final
            // failure with PushFileStoreCertificateDeploymentOptionNotAvailable.
            if (rootCAAsByteArray == null)
            {
                const string message = "Unable to get filestore root certificate information.";
                Log.Error(message);

                await HandleErrorForCertificateDeploymentAsync(callback, WebEntities.ErrorCode.PushFileStoreCertificateDeploymentOptionNotAvailable, null,
                    devices, idTracker);
                return false;
            }

            // BuildFileStoreContentJson later reads this JSON back and base64-decodes its Content
            // when the target input is file-typed.
            var rootCAFileType = new FileType("cacert.pem", "text/plain", rootCAAsByteArray);
            var fileTypeAsJson = rootCAFileType.ToJson();

            // Creating a root certificate deployment action per device type
            foreach (var deviceGroupedByType in devicesGroupedByType)
            {
                // The first device of the group stands for its whole device type when looking up
                // the operation.
                var rootCertificateDeploymentAction = CreateRootCertificateDeploymentAction(
                    deviceGroupedByType.Value.FirstOrDefault(), SemanticParser.ArgSemanticType.Connect_FileStore_Server_Root_PushFile,
                    fileTypeAsJson);

                // A device type without a fitting input gets a final failure for all of its
                // devices, and the other types are still processed.
                if (rootCertificateDeploymentAction == null)
                {
                    await SendMissingActionNotificationAsync(callback, deviceGroupedByType, idTracker,
                        SemanticParser.ArgSemanticType.Connect_FileStore_Server_Root_PushFile, WebEntities.ErrorCode.PushFileStoreCertificateDeploymentOptionNotAvailable, ruleId, userId);
                    continue;
                }

                // Uses the caller's callback unchanged; root certificate pushes record no
                // deployment status on certificates.
                await SendDeviceActionToPAAsync(context, rootCertificateDeploymentAction,
                    deviceGroupedByType.Value.Select(d => d.Id), idTracker, ruleId, collectData, userId, false, false, callback);

                // A rule-triggered run has a rule id and is not written to the audit log.
                if (ruleId is null)
                {
                    AuditLoggingService.DevicesDeployRootCertificate(deviceGroupedByType.Value, userId);
                }
            }

            return true;
        }
        finally
        {
            var failureResult = new CertificateProcessingResult(WebEntities.ErrorCode.CertificateDeploymentFailureUnreached,
                DeploymentStatus.DeploymentFailed, string.Empty, null, null, null);

            await DeliverActionResultAsync(callback, idTracker.NotProcessedIds, idTracker,
                CertificateProcessingState.DeploymentFailure, failureResult);
        }
    }

    /// <summary>
    /// Same flow as the file store root push, except the certificate bytes are the public part of
    /// the Connect root certificate read from the database. The matching input is Connect_Root.
    /// </summary>
    public async Task<bool> TriggerPushDratavoConnectRootCertificateActionAsync(ApplicationDbContext context,
        IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId)
    {
        var idTracker = ActionResultTracker.GetTracker(devices?.Select(x => x.Id));
        try
        {
            Dictionary<int, List<IDevice>> devicesGroupedByType = GetDevicesGroupedByType(devices);

            // Getting the connect root certificate from the system and building a FileType typed object
            var connectRootCertBytes = CertificateDatabaseService.GetPublicPortionOfConnectRootCertificate(context);
            // With no root certificate stored, every device gets a final failure carrying this
            // message.
            if (connectRootCertBytes == null)
            {
                const string message = "Unable to get connect root certificate information.";
                Log.Error(message);

                var result = new CertificateProcessingResult(WebEntities.ErrorCode.PushConnectRootCertificateDeploymentOptionNotAvailable,
                    DeploymentStatus.DeploymentFailed, message, null, null, null);
                await DeliverActionResultAsync(callback, devices.Select(x => x.Id), idTracker,
                    CertificateProcessingState.DeploymentFailure, result);
                return false;
            }

            // The JSON wrapping is identical to the file store root push, so file-typed inputs go
            // through the same content conversion.
            var connectRootCertFileType = new FileType("cacert.pem", "text/plain", connectRootCertBytes);
            var fileTypeAsJson = connectRootCertFileType.ToJson();

            // Creating a connect root certificate deployment action per device type
            foreach (var deviceGroupedByType in devicesGroupedByType)
            {
                var rootCertificateDeploymentAction = CreateRootCertificateDeploymentAction(
                    deviceGroupedByType.Value.FirstOrDefault(), SemanticParser.ArgSemanticType.Connect_Root,
                    fileTypeAsJson);

                if (rootCertificateDeploymentAction == null)
                {
                    await SendMissingActionNotificationAsync(callback, deviceGroupedByType, idTracker,
                        SemanticParser.ArgSemanticType.Connect_Root, WebEntities.ErrorCode.PushConnectRootCertificateDeploymentOptionNotAvailable, ruleId, userId);
                    continue;
                }

                await SendDeviceActionToPAAsync(context, rootCertificateDeploymentAction,
                    deviceGroupedByType.Value.Select(d => d.Id), idTracker, ruleId, collectData, userId, false, false, callback);

                if (ruleId is null)
                {
                    AuditLoggingService.DevicesDeployRootCertificate(deviceGroupedByType.Value, userId);
                }
            }

            return true;
        }
        finally
        {
            var failureResult = new CertificateProcessingResult(WebEntities.ErrorCode.CertificateDeploymentFailureUnreached,
                DeploymentStatus.DeploymentFailed, string.Empty, null, null, null);

            await DeliverActionResultAsync(callback, idTracker.NotProcessedIds, idTracker,
                CertificateProcessingState.DeploymentFailure, failureResult);
        }
    }

    /// <summary>
    /// Unlike the two push variants, sends no certificate bytes. The action receives a
    /// FileStoreView holding the download URL for the file store root certificate, stamped with the
    /// current UTC time, and targets the Connect_FileStore_Server_Root input.
    /// </summary>
    public async Task<bool> TriggerRootCertificateDeployActionAsync(ApplicationDbContext context,
        IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId)
    {
        var idTracker = ActionResultTracker.GetTracker(devices?.Select(x => x.Id));
        try
        {
            Dictionary<int, List<IDevice>> devicesGroupedByType = GetDevicesGroupedByType(devices);

            // Getting the root category for the connect web certificate and building a FileStoreView typed object
            var rootCertDownloadUrl = MsUrlService.GetFileStoreRootCertDownloadUnsecuredUrl(false);

            // Built once and shared by every device type's action.
            var fileStoreView = new FileStoreView
            {
                IsRemoved = false,
                RemovalDate = null,
                LastModified = DateTimeOffset.UtcNow,
                Url = rootCertDownloadUrl,
                Name = "cacert.pem"
            };

            var fileStoreViewAsJson = fileStoreView.ToJson();

            // Creating a root certificate deployment action per device type
            foreach (var deviceGroupedByType in devicesGroupedByType)
            {
                // A file-typed input passes this JSON to BuildFileStoreContentJson as well; other
                // inputs get it as is.
                var rootCertificateDeploymentAction = CreateRootCertificateDeploymentAction(
                    deviceGroupedByType.Value.FirstOrDefault(), SemanticParser.ArgSemanticType.Connect_FileStore_Server_Root, fileStoreViewAsJson);

                if (rootCertificateDeploymentAction == null)
                {
                    await SendMissingActionNotificationAsync(callback, deviceGroupedByType, idTracker,
                        SemanticParser.ArgSemanticType.Connect_FileStore_Server_Root, WebEntities.ErrorCode.RootCertificateDeploymentOptionNotAvailable, ruleId, userId);
                    continue;
                }

                await SendDeviceActionToPAAsync(context, rootCertificateDeploymentAction,
                    deviceGroupedByType.Value.Select(d => d.Id), idTracker, ruleId, collectData, userId, false, false, callback);

                if (ruleId is null)
                {
                    AuditLoggingService.DevicesDeployRootCertificate(deviceGroupedByType.Value, userId);
                }
            }

            return true;
        }
        finally
        {
            var failureResult = new CertificateProcessingResult(WebEntities.ErrorCode.CertificateDeploymentFailureUnreached,
                DeploymentStatus.DeploymentFailed, string.Empty, null, null, null);

            await DeliverActionResultAsync(callback, idTracker.NotProcessedIds, idTracker,
                CertificateProcessingState.DeploymentFailure, failureResult);
        }
    }

    /// <summary>
    /// Reports a final DeploymentFailure for every device of one device type. The message names the
    /// semantic type with underscores shown as spaces.
    /// </summary>
    private async Task SendMissingActionNotificationAsync(ActionResultCallback callback,
        KeyValuePair<int, List<IDevice>> deviceGroupedByType, IDeviceIdTracker idTracker,
        SemanticParser.ArgSemanticType argSemanticType, ErrorCode errorCode, int? ruleId, int? userId)
    {
        var certificateCategory = argSemanticType.ToString().Replace("_", " ");
        var deviceList = deviceGroupedByType.Value;

        var message = "Device does not have valid certificate deploy actions for certificate category " +
                      certificateCategory;
        // Logs the device type of the first device; all devices in the group share it.
        Log.Error("Could not deploy certificate for device type {DeviceTypeId}: {ErrorMsg}", deviceGroupedByType.Value.FirstOrDefault().DeviceTypeId, message);

        var result = new CertificateProcessingResult(errorCode, DeploymentStatus.DeploymentFailed, message, null, null, null);

        await DeliverActionResultAsync(callback, deviceList.Select(x => x.Id), idTracker,
            CertificateProcessingState.DeploymentFailure, result);
    }

    /// <summary>
    /// Builds the device-type-id to device-list map by hand. Devices keep their input order within
    /// each list, and each type appears once however many devices it has.
    /// </summary>
    private Dictionary<int, List<IDevice>> GetDevicesGroupedByType(IEnumerable<IDevice> devices)
    {
        var devicesGroupedByType = new Dictionary<int, List<IDevice>>();
        foreach (var device in devices)
        {
            // Reads DeviceTypeId.Value, which throws for a device with no type id.
            if (!devicesGroupedByType.TryGetValue(device.DeviceTypeId.Value, out var devicesInType))
            {
                devicesInType = new List<IDevice>();
                devicesGroupedByType.Add(device.DeviceTypeId.Value, devicesInType);
            }

            devicesInType.Add(device);
        }

        return devicesGroupedByType;
    }

    /// <summary>
    /// Walks the device type's semantic operations and stops at the first input whose semantic type
    /// contains every flag of argSemanticType. It builds an action with only that input filled. A
    /// file-typed input gets its content rebuilt by BuildFileStoreContentJson; any other input gets
    /// the JSON unchanged. Returns null and logs an error when no input matches.
    /// </summary>
    private Action CreateRootCertificateDeploymentAction(IDevice device, SemanticParser.ArgSemanticType argSemanticType,
        string json)
    {
        var type = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
        var semanticEntityOperations = SemanticEngineService.GetSemanticOperationsFromDeviceTypeId(type.InternalId);

        foreach (var semanticEntityOperation in semanticEntityOperations)
        {
            // Operations without inputs cannot carry the certificate and are skipped.
            if (semanticEntityOperation.InputsDict == null)
            {
                continue;
            }

            var inputValuesDict = new Dictionary<string, string>();
            var optionalArgsDict = new Dictionary<string, bool>();

            foreach (var opInput in semanticEntityOperation.InputsDict)
            {
                var input = opInput.Value.Input;
                // HasFlag needs all flags of the requested type on the input, not just one shared
                // flag.
                if (input.ArgSemanticType.HasFlag(argSemanticType))
                {
                    if (input is { DataType: ISimpleDataType { PropertyType: PropertyType.@file } })
                    {
                        inputValuesDict.Add(opInput.Key, BuildFileStoreContentJson(json, input.ArgSemanticType));
                    }
                    else
                    {
                        inputValuesDict.Add(opInput.Key, json);
                    }

                    // Records whether the single input is optional so the action builder can treat
                    // it accordingly.
                    optionalArgsDict.Add(opInput.Key, opInput.Value.Input.Optional);

                    return ActionCreationService.CreateAction(semanticEntityOperation.Operation,
                        inputValuesDict, optionalArgsDict);
                }
            }
        }

        Log.Error("The device {DeviceName} does not contain any root category for deployment", device.Name);
        return null;
    }

    /// <summary>
    /// Builds the filestore json containing the needed information
    /// Expected format is {"name":"root.pem","content":"besae64EncodedContentHere","contentTransferEncoding":1} or
    /// {"name":"root.pem","content":"cert content","contentTransferEncoding":0}
    /// </summary>
    /// <param name="json"></param>
    /// <param name="argSemanticType"></param>
    /// <returns></returns>
    private static string BuildFileStoreContentJson(string json, SemanticParser.ArgSemanticType argSemanticType)
    {
        // The JSON must be a FileType whose Content is base64 text.
        var rootCertInfo = JsonConvert.DeserializeObject<FileType>(json);
        // Throws FormatException when Content is not valid base64.
        var decodedContent = Convert.FromBase64String(rootCertInfo.Content);

        string fileStoreContent;
        ContentTransfer contentTransferEncoding;
        // The plain-text flag sends the certificate as UTF-8 text with text encoding. Otherwise
        // the bytes are base64-encoded again with base64 encoding, so the decode and re-encode
        // gives the same base64 content.
        if (argSemanticType.HasFlag(SemanticParser.ArgSemanticType.CertificateDratavoConnectRootPlainText))
        {
            // the connect root cert should contain the certificate in plain text inside the content from filestore
            fileStoreContent = Encoding.UTF8.GetString(decodedContent);
            contentTransferEncoding = ContentTransfer.text;
        }
        else
        {
            fileStoreContent = Convert.ToBase64String(decodedContent);
            contentTransferEncoding = ContentTransfer.base64;
        }

        // The SHA-256 hash is taken over the content string as sent, text or base64, and the name
        // is always cacert.pem whatever name the input carried.
        var fileStoreView = new FileStoreView
        {
            Name = "cacert.pem",
            Content = fileStoreContent,
            ContentTransferEncoding = contentTransferEncoding,
            Sha256Hash = HashHelper.ComputeSha256HashAsBase64(fileStoreContent)
        };

        return fileStoreView.ToJson();
    }

    /// <summary>
    /// Keeps the operations that the hide condition does not hide for this device type and protocol
    /// and that have at least one certificate, key or PKCS12 input.
    /// </summary>
    private IEnumerable<ISemanticEntityOperation> GetRelevantSemanticOperations(DeviceType deviceType, ProtocolDefinition protocol)
    {
        return SemanticEngineService.GetSemanticOperationsFromDeviceTypeId(deviceType.InternalId)
            .Where(x => !HideEvaluator.ShouldHide(x.Operation.HideCondition, null, deviceType.InternalId, protocol.InternalId, null, x.Operation) &&
                        x.InputsDict is not null &&
                        x.InputsDict.Values.Any(opInput => SemanticParser.ArgSemanticTypeHelper.IncludesCertificateKeyOrPkcs12(opInput.Input.ArgSemanticType)));
    }

    /// <summary>
    /// Forwards to the shared helper with this service's user role filter.
    /// </summary>
    private async ValueTask<bool> UserHasPermissionToGenerateDeployOrRenewCertificates(ApplicationDbContext context,
        int deviceId)
    {
        return await DeviceCertificatesProcessingHelper.UserHasPermissionToGenerateDeployOrRenewCertificatesAsync(
            UserRolesFilteringHelper, context, deviceId);
    }

    /// <summary>
    /// Logs the error, stores it on the certificate, and gives the device a final
    /// DeploymentFailure, which removes it from the tracker.
    /// </summary>
    private async Task HandleErrorForDeviceCertificateDeploymentAsync(ApplicationDbContext context, ActionResultCallback callback,
        ErrorCode errorCode, IDevice device, Certificate certificate, IDeviceIdTracker idTracker, string errorText)
    {
        Log.Error(errorText);

        await CertificateManagementService.SetCertificateErrorMessageAsync(context, new[] { certificate.Id }, errorText);

        var result = new CertificateProcessingResult(errorCode, DeploymentStatus.DeploymentFailed, errorText, null, null, null);

        await DeliverActionResultAsync(callback, device.Id, idTracker,
            CertificateProcessingState.DeploymentFailure, result);
    }

    /// <summary>
    /// Sends one identical failure to each listed device; the message names the certificate and the
    /// error code.
    /// </summary>
    private async Task HandleErrorForCertificateDeploymentAsync(ActionResultCallback callback,
        ErrorCode errorCode, string certificateName, IEnumerable<IDevice> devices, IDeviceIdTracker idTracker)
    {
        var errorMsg = $"Unable to deploy {certificateName} certificate with error {errorCode}";
        Log.Error(errorMsg);

        var result = new CertificateProcessingResult(errorCode, DeploymentStatus.DeploymentFailed, errorMsg, null, null, null);

        await DeliverActionResultAsync(callback, devices.Select(x => x.Id), idTracker,
            CertificateProcessingState.DeploymentFailure, result);
    }

    /// <summary>
    /// Gives every device the same final GenerationFailure with a fixed message. A null device list
    /// sends nothing.
    /// </summary>
    private async Task HandleErrorForInvalidCertificateTemplateIdAsync(ActionResultCallback callback,
        ErrorCode errorCode, IEnumerable<IDevice> devices, IDeviceIdTracker idTracker, int? userId, int? ruleId)
    {
        var errorMsg = "Unable to generate certificate, generation failed as it does not contain valid input argument CertificateTemplateId";

        Log.Error(errorMsg);

        var result = new CertificateProcessingResult(errorCode, DeploymentStatus.DeploymentFailed, errorMsg, null, null, null);

        await DeliverActionResultAsync(callback, devices?.Select(x => x.Id), idTracker,
            CertificateProcessingState.GenerationFailure, result);
    }

    /// <summary>
    /// Reports one device's generation failure with the template id in both the message and the
    /// result.
    /// </summary>
    private async Task HandleErrorForCertificateGenerationAsync(ActionResultCallback callback,
        ErrorCode errorCode, int? certificateTemplateId, IDevice device, IDeviceIdTracker idTracker,
        int? userId, int? ruleId)
    {
        var errorMsg =
            $"Unable to generate certificate, generation failed for the device {device.Name} and certificate template {certificateTemplateId} with error {errorCode}";

        Log.Error(errorMsg);

        var result = new CertificateProcessingResult(errorCode, DeploymentStatus.DeploymentFailed, errorMsg,
            null, certificateTemplateId, null);

        await DeliverActionResultAsync(callback, device.Id, idTracker,
            CertificateProcessingState.GenerationFailure, result);
    }

    /// <summary>
    /// Subscribes the rule handler for this single device and adds a bag item holding the
    /// certificate ids and template ids. The handler later reads that bag item from the request
    /// context.
    /// </summary>
    private ActionResultCallback SubscribeToProcessCertificateListIsDeployed(ActionResultCallback callback,
        int deviceId, List<int> certificateIdList, int? certTemplateId, int? caTemplateId)
    {
        callback = ActionResultCallback.Subscribe(callback, new[] { deviceId }, ActionResultCallbackRuleHandlerAsync);
        callback.RequestContext.Add(new DeployCertificatesListBagItem(certificateIdList, certTemplateId, caTemplateId));

        return callback;
    }

    /// <summary>
    /// Marks the devices as processed before handing the action on. Once sent, their result comes
    /// from the device, not from the finally blocks that report unreached devices.
    /// </summary>
    private async Task SendDeviceActionToPAAsync(ApplicationDbContext context,
        Action action, IEnumerable<int> deviceIds, IDeviceIdTracker idTracker, int? ruleId,
        bool collectData, int? userId, bool sendBrowserNotification, bool isFingerprintAction, ActionResultCallback callback)
    {
        idTracker.ForgetAsProcessed(deviceIds);
        // The rule id and user id go along with the action as its run context.
        var ctx = new RuleRunCtxOptional(ruleId, null, userId);
        await DeviceActionFiringService.SendDeviceActionToPAAsync(action, callback,
                deviceIds, ctx, collectData, sendBrowserNotification, isFingerprintAction);
    }

    /// <summary>
    /// Runs for the subscribed deploy callback. On the final response it updates the certificates'
    /// deployment status, queues them for deletion on success, and adds the deployment result and
    /// error code to the result bag.
    /// </summary>
    [SuppressMessage("Performance", "CA1822", Justification = "Having the methods as coroutine rule handlers.")]
    protected async Task ActionResultCallbackRuleHandlerAsync(IActionResultCallbackInfo callback,
        ActionResultContext result)
    {
        // Intermediate responses are ignored; only the final one changes certificate state.
        if (!result.Final)
        {
            return;
        }

        // Without an action response the deployment counts as failed with a fixed message.
        var success = false;
        uint trId = 0;
        var errMessage = string.Empty;
        uint errorCode = 0;

        if (result.Results.TryGet<ActionResponseResultItem>(out var response) &&
            response.ActionResponse is not null)
        {
            success = response.ActionResponse.Success;
            trId = response.ActionResponse.RequestId;
            errMessage = response.ActionResponse.Message;
            errorCode = response.ActionResponse.ErrorCode;
        }
        else
        {
            errMessage = "Certificate related operation was not triggered";
        }


        // The bag item is present only on callbacks built by
        // SubscribeToProcessCertificateListIsDeployed.
        DeployCertificatesListBagItem certificatesListBagItem = null;
        if (callback.RequestContext != null)
        {
            callback.RequestContext.TryGet(out certificatesListBagItem);
        }

        var certificateIdList = certificatesListBagItem?.CertificatesIds;
        var deviceId = result.AssociatedId;
        // No certificate ids means nothing to update, so the result passes on unchanged.
        if (certificateIdList != null && certificateIdList.Any())
        {
            ApplicationDbContext dbContext = null;
            var disposeDbContext = false;
            try
            {
                // Uses the database context carried in the result when there is one. Otherwise it
                // creates its own, which the finally block disposes.
                if (result.Results.TryGet<DbContextResultItem>(out DbContextResultItem dbContextResultItem))
                {
                    dbContext = dbContextResultItem.DbContext;
                }
                else
                {
                    disposeDbContext = true;
                    dbContext = MsDbContextFactory.CreateNewApplicationDbContext();
                }

                Log.Debug(
                    "Received response {Success} for certificate deploy action. trid:{RequestId} Device:{DeviceId}. Error msg: {ErrMessage}, error code: {ErrCode}",
                    success, trId, deviceId, errMessage, errorCode);

                // An empty message from the device is replaced by the description of its numeric
                // error code.
                var errorMessageFromAgent = string.IsNullOrEmpty(errMessage) ?
                    TransactionEngine.Communication.ErrorCodesHelper.GetDescription(errorCode) : errMessage;
                var errorMessage = $"Certificate deployment failed. {errorMessageFromAgent}";

                var deploymentStatus = success ? DeploymentStatus.Deployed : DeploymentStatus.DeploymentFailed;
                await CertificateManagementService.UpdateDeploymentStatusAsync(dbContext, deviceId,
                    certificateIdList, deploymentStatus, errorMessage);

                // Only successful deployments queue their certificate ids for deletion.
                if (success)
                    removeCertificateOnSuccessfulDeployQueue.Append(certificateIdList);

                // A failure is reported with CertificateDeploymentFailureUnreached; success
                // carries no error code.
                ErrorCode? resultErrorCode = !success ? WebEntities.ErrorCode.CertificateDeploymentFailureUnreached : null;
                var deployResult = new CertificateProcessingResult(resultErrorCode, deploymentStatus, errorMessage,
                    certificateIdList, certificatesListBagItem?.CertTemplateId, certificatesListBagItem?.CaTemplateId);
                // The two flags are in the same order as the generation and deployment flags built
                // in DeliverActionResultAsync.
                var contextResult = new DeviceCertificateResultItem(CertificateProcessingStep.Deployment, false, true,
                    deployResult);
                result.Results.Add(contextResult);

                var state = new GlobalActionResponseBagItem(resultErrorCode, null);
                result.Results.Add(state);
            }
            finally
            {
                // Only a context created here is disposed; one taken from the result belongs to
                // whoever supplied it.
                if (disposeDbContext && dbContext != null)
                {
                    dbContext.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Delivers the same state and result to each device in turn; a null id list does nothing.
    /// </summary>
    private async Task DeliverActionResultAsync(ActionResultCallback callback,
        IEnumerable<int> deviceIds, IDeviceIdTracker tracker, CertificateProcessingState state,
        CertificateProcessingResult result)
    {
        if (deviceIds == null)
            return;
        foreach (var deviceId in deviceIds)
        {
            await DeliverActionResultAsync(callback, deviceId, tracker, state, result);
        }
    }

    /// <summary>
    /// Does nothing without a callback, and then the tracker is not updated either. A final state
    /// removes the device from the tracker before delivery.
    /// </summary>
    private async Task DeliverActionResultAsync(ActionResultCallback callback, int deviceId,
        IDeviceIdTracker tracker, CertificateProcessingState state, CertificateProcessingResult result)
    {
        if (callback == null)
            return;

        try
        {
            if (state.final)
            {
                tracker.ForgetAsProcessed(deviceId);
            }

            var callbackResult = new ActionResultContext(state.success, state.final, deviceId,
                result.ErrorMessage);
            // For a failed state both flags come out true. For a successful one, each is true only
            // when it is the current step and marked done. A generation success on the
            // generate-and-deploy path gives generation true and deployment false.
            var generationSuccess = !state.success ||
                                          (state.step == CertificateProcessingStep.Generation && state.generationDone);
            var deploySuccess = !state.success ||
                                      (state.step == CertificateProcessingStep.Deployment && state.deploymentDone);

            callbackResult.Results.Add(new DeviceCertificateResultItem(state.step, generationSuccess, deploySuccess, result));

            var resultError = new GlobalActionResponseBagItem(result.ErrorCode, null);
            callbackResult.Results.Add(resultError);

            // Any exception here or above is logged and not rethrown, so the loops in the finally
            // blocks keep delivering to the other devices.
            await ActionResultTracker.TryDeliverActionResultAsync(callback, callbackResult);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to trigger an action callback for device id {DeviceId}, with result {Success}", deviceId,
                state.success);
        }
    }

    /// <summary>
    /// Returns PEM when the device type or protocol is unknown. Otherwise it returns PKCS12 if any
    /// action not hidden for this type and protocol has a PKCS12 input for the category. This
    /// checks all profile actions, not only those flagged for generation.
    /// </summary>
    private CertificateFormat DetermineCertificateFormat(IDevice device, CertificateCategory category)
    {
        var deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
        var deviceProtocol = ProtocolAdaptersService.GetProtocolById(device.ProtocolId);

        if (deviceProtocol == null || deviceType == null)
        {
            return CertificateFormat.PEM;
        }

        // Reached only after the device type was found, so DeviceTypeId is expected to have a
        // value here.
        var actions = DeviceTypesInMemoryService.GetDeviceProfileActions(device.DeviceTypeId.Value);

        var isPKCS12Supported = SemanticEngineService
            .FilteroutHiddenActions(deviceType.InternalId, null, actions, deviceProtocol.InternalId)
            .SelectMany(x => x.Inputs.Values
                .Select(a =>
                    SemanticParser.ArgSemanticTypeHelper.IsForPKCS12Certificate(a.ArgSemanticType) &&
                    ArgSemanticTypeIsForCertificateCategory(a.ArgSemanticType, category)))
            .Any(x => x);

        return isPKCS12Supported ? CertificateFormat.PKCS12 : CertificateFormat.PEM;
    }

    /// <summary>
    /// True when the argument type shares at least one flag with the category's semantic type; a
    /// null type is never a match.
    /// </summary>
    private bool ArgSemanticTypeIsForCertificateCategory(SemanticParser.ArgSemanticType? argSemanticType, CertificateCategory category) =>
        argSemanticType != null &&
        (argSemanticType & CertificateActionBuilder.GetSemanticTypeFromCertificateCategory(category)) != SemanticParser.ArgSemanticType.Not_Set;

    /// <summary>
    /// Each queued run creates and disposes its own database context.
    /// </summary>
    private async Task RemoveCertificateOnSuccessfulDeploy(IEnumerable<int> certificateIds)
    {
        var dbContext = MsDbContextFactory.CreateNewApplicationDbContext();
        try
        {
            await CertificateManagementService.DeleteCertificateOnDeployAsync(dbContext, certificateIds);
        }
        finally
        {
            dbContext?.Dispose();
        }
    }

    /// <summary>
    /// Disposes the removal queue.
    /// </summary>
    public void Dispose()
    {
        removeCertificateOnSuccessfulDeployQueue?.Dispose();
    }

    /// <summary>
    /// Describes a delivery: the step, whether the result is final, whether it succeeded, and which
    /// step is done. All four presets are final. The failures mark only their own step done,
    /// GenerationFailure with generationDone true and DeploymentFailure with neither, and the
    /// successes mark their own step done.
    /// </summary>
    private record struct CertificateProcessingState(CertificateProcessingStep step, bool final, bool success, bool generationDone, bool deploymentDone)
    {
        public static CertificateProcessingState GenerationFailure => new(CertificateProcessingStep.Generation, true, false, true, false);
        public static CertificateProcessingState GenerationSuccess => new(CertificateProcessingStep.Generation, true, true, true, false);
        public static CertificateProcessingState DeploymentFailure => new(CertificateProcessingStep.Deployment, true, false, false, false);
        public static CertificateProcessingState DeploymentSuccess => new(CertificateProcessingStep.Deployment, true, true, false, true);
    }
}
