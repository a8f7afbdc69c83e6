/*
 * Forwards HTTP-style remote control requests to a device through a protocol adapter (PA) and
 * hands the later reply back to the caller. ExecuteRemoteControlRequestAsync checks the device and
 * builds a target URI that must stay on the device's own host. It picks the PA, wraps method,
 * headers and base64 body in a high-priority action, and sends it to the transaction engine.
 * Before sending, it stores a completion source under the key (PA internal id, request id) in a
 * shared concurrent dictionary. The reply comes in through OnRemoteControlResponseFromPa, and a
 * 30-second timer can cancel the request through OnRequestTimeOut; whichever removes the
 * dictionary entry first settles the task. The other public methods set and list the PAs a device
 * may use for remote control.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.TransactionEngine.Communication;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.DevicesRemoteControl;

public class DeviceRemoteControlService : IDeviceRemoteControlService
{
    /// <summary>
    /// Pending requests keyed by (PA internal id, request id), each holding the caller's completion
    /// source and its timeout source. Only the response handler and the timeout callback remove
    /// entries, and each uses an atomic TryRemove, so only one of them settles a given request.
    /// </summary>
    private ConcurrentDictionary<(string, uint), (TaskCompletionSource<RemoteHttpResponseMessage>, CancellationTokenSource)> ActiveProtocolAdapterRemoteControlRequests { get; } = new();

    public DeviceRemoteControlService(
        IDevicesDatabaseService devicesDatabaseService,
        ICommunicationService communicationService,
        IActionCreationService actionCreationService,
        IProtocolAdaptersService protocolAdaptersService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        ICacheManager cacheManager,
        IAuditLoggingService auditLoggingService)
    {
        DevicesDatabaseService = devicesDatabaseService;
        ActionCreationService = actionCreationService;
        CommunicationService = communicationService;
        ProtocolAdaptersService = protocolAdaptersService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        CacheManager = cacheManager;
        AuditLoggingService = auditLoggingService;
        // Registering here routes PA remote control responses to this instance once it is
        // constructed; the handler ignores the context it is given.
        CommunicationService.RegisterProtocolAdapterRemoteControlEventListener(OnRemoteControlResponseFromPa);
    }

    private IDevicesDatabaseService DevicesDatabaseService { get; }
    private ICommunicationService CommunicationService { get; }
    private IActionCreationService ActionCreationService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private ICacheManager CacheManager { get; }

    private static readonly Serilog.ILogger Log =
        Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Stores a per-device PA override that later takes precedence over the device's own PA in
    /// ExecuteRemoteControlRequestAsync. Validation failures throw before anything is written.
    /// </summary>
    public async Task SetRemoteControlPaIdAsync(ApplicationDbContext dbContext, int deviceId, int paId)
    {
        IDevice? device = DevicesDatabaseService.FindActiveDeviceById(dbContext, deviceId);
        if (device is null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId);
        }

        // A missing type id becomes -1 for the lookup, so a device without a type ends in the
        // error below rather than a null dereference.
        DeviceType? deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId ?? -1, true);
        // deviceType could be missing, null and None if it is deactivated - throw error
        if (deviceType is null || deviceType.RemoteControlCapability == RemoteControlCapability.None)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceRemoteControlInvalidDeviceArgument, nameof(deviceId),
                "Devicetype is deactivated or does not support remote control");
        }

        ProtocolAdapter? protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(paId);
        if (protocolAdapter is null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundProtocolAdapter, paId);
        }

        if (protocolAdapter.ClusterRole == Connect.Common.Clusterization.ProtocolAdapterClusterRole.ClusterMember)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceRemoteControlClusterPaNotSupported, nameof(paId));
        }
        // The PA is accepted if it is the device's own PA or if it handles the device's protocol.
        // For example, a PA that is not the device's own and lists no protocol matching
        // device.ProtocolId is rejected.
        if (protocolAdapter.Id != device.ProtocolAdapterId && ProtocolAdaptersService.GetProtocolsByProtocolAdapterId(protocolAdapter.Id).All(p => p.Id != device.ProtocolId))
        {
            throw new InvalidArgumentException(ErrorCode.DeviceRemoteControlPaNotSupported, nameof(paId));
        }

        // The override is written only when the cache already holds the device; otherwise the
        // method returns without storing anything and without an error. Awaiting the sync means
        // the value is persisted before the call completes.
        if (CacheManager.GetCacheManagerDevice().GetDeviceExists(deviceId))
        {
            CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, 
                new SyntheticDTO
                {
                    RemoteControlPaId = paId
                });
            await CacheManager.SyncToDBNowBlockingAsync();
        }
    }

    /// <summary>
    /// Reports the current override together with the non-cluster-member PAs that handle the
    /// device's protocol, or an empty list when the device type cannot be remote controlled.
    /// </summary>
    public SupportedProtocolAdaptersView GetSupportedRemoteControlPasByDevice(ApplicationDbContext dbContext, int deviceId)
    {
        IDevice? device = DevicesDatabaseService.FindActiveDeviceById(dbContext, deviceId);
        if (device is null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId);
        }

        IEnumerable<ProtocolAdapterView> supportedPas;
        DeviceType? deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId ?? -1, true);
        // deviceType could be missing, null and None if it is deactivated - return empty list PA-supported
        if (deviceType is null || deviceType.RemoteControlCapability == RemoteControlCapability.None)
        {
            supportedPas = [];
        }
        else
        {
            supportedPas = ProtocolAdaptersService
                .GetProtocolAdapterViewsByProtocolId(device.ProtocolId)
                .Where(x => x.ClusterRole != Connect.Common.Clusterization.ProtocolAdapterClusterRole.ClusterMember);
        }

        return new SupportedProtocolAdaptersView
        {
            DeviceId = deviceId,
            RemoteControlPaId = device.RemoteControlPaId,
            SupportedProtocolAdapters = supportedPas
        };
    }

    /// <summary>
    /// Returns a nested task: the outer one completes once the request has been sent. The inner one
    /// gets the device's reply, faults if the reply cannot be deserialized, or is cancelled after
    /// 30 seconds.
    /// </summary>
    public async Task<Task<RemoteHttpResponseMessage>> ExecuteRemoteControlRequestAsync(ApplicationDbContext dbContext, int deviceId, string endpoint,
        string method, IHeaderDictionary headers, Stream bodyStream, bool logAudit)
    {
        IDevice? device = DevicesDatabaseService.FindActiveDeviceById(dbContext, deviceId);
        if (device is null)
        {
            throw new EntityNotFoundException(ErrorCode.DeviceRemoteControlInvalidDeviceArgument, nameof(deviceId),
                $"Device '{deviceId}' does not exist or user has no permission");
        }

        // From here on, endpoint is the full absolute URI. ConstructRemoteControlUri has already
        // rejected any suffix that would point to another host.
        Uri remoteControlUri = ConstructRemoteControlUri(device, endpoint);
        endpoint = remoteControlUri.AbsoluteUri;

        ProtocolDefinition? protocol = ProtocolAdaptersService.GetProtocolById(device.ProtocolId);
        if (protocol is null)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceRemoteControlInvalidDeviceArgument,
                $"The associated protocol '{device.ProtocolId}' is not found");
        }

        IEnumerable<ProtocolAdapter> paEntitiesHandlingProtocol =
            ProtocolAdaptersService.GetProtocolAdaptersByProtocolId(device.ProtocolId, true);

        // The override wins over the device's default PA, but only a PA in the list handling the
        // protocol can match. An override that is not in that list therefore fails here even if
        // the default PA is connected.
        ProtocolAdapter? paToUse = paEntitiesHandlingProtocol
            .FirstOrDefault(x => x.Id == (device.RemoteControlPaId ?? device.ProtocolAdapterId));

        if (paToUse is null || !paToUse.IsConnected)
        {
            string message = $"No PA available to handle remote control request from device {deviceId}";
            Log.Error(message);
            throw new InvalidStateException(ErrorCode.DeviceRemoteControlPaUnavailable, message);
        }

        Log.Information("Handle device {DeviceId} remote control request with PA {Id} {InternalId}", deviceId, paToUse.Id, paToUse.InternalId);
        // This overwrites any Connection value in the caller's header dictionary, and the change
        // is visible to the caller.
        headers["Connection"] = new[]{"Keep-Alive"};
        // Each header becomes one "Name:values" string, with multiple values joined by a space;
        // Accept with values a and b becomes "Accept:a b".
        IEnumerable<string> headerList = headers.Select(kvp => $"{kvp.Key}:{string.Join(" ", kvp.Value.ToArray())}");

        string contentBase64;
        // The whole body is buffered in memory because action arguments are strings, so it is
        // carried as base64.
        using (MemoryStream memoryStream = new())
        {
            await bodyStream.CopyToAsync(memoryStream).ConfigureAwait(false);
            contentBase64 = Convert.ToBase64String(memoryStream.ToArray());
        }

        Dictionary<string, string> actionArguments = new()
        {
            { "Url", endpoint }, { "Method", method },
            { "Headers", JsonSerializer.Serialize(headerList) },
            { "ContentBase64", contentBase64 }
        };

        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action =
            ActionCreationService.CreateAction("RemoteControlRequest",
                "RemoteControlRequest", actionArguments,
                priority: Priorities.High);

        // The PA's response is matched on ProtocolAdapterInternalId and RequestId, so these two
        // values form the dictionary key used below.
        ProtocolActionInvocation actionInvocationMsg = new()
        {
            ActionTrackingInfo = new ActionTrackingInfo(), RequestId = RequestIdHelper.GetNextRequestId(),
            Action = action, ProtocolId = protocol.InternalId, ProtocolAdapterId = paToUse.InternalId
        };

        // RunContinuationsAsynchronously keeps the caller's continuations from running inline on
        // the thread that completes the task, which is the response listener or the timer
        // callback.
        TaskCompletionSource<RemoteHttpResponseMessage>
            responseTaskCompletion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        CancellationTokenSource cancellationTokenSource = new();
        cancellationTokenSource.Token.Register(() => OnRequestTimeOut(paToUse.InternalId, actionInvocationMsg.RequestId));
        ActiveProtocolAdapterRemoteControlRequests.GetOrAdd((actionInvocationMsg.ProtocolAdapterId, actionInvocationMsg.RequestId),
            (responseTaskCompletion, cancellationTokenSource));

        IncomingTransactionEngineMessage transactionEngineMessage = new()
        {
            ProtocolAction = actionInvocationMsg
        };

        // The timer starts before sending, so the 30 seconds include the send. If the send throws,
        // the entry stays until the timeout removes it.
        cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(30));
        await CommunicationService.SendMsgToTransactionEngineAsync(transactionEngineMessage);

        if(logAudit)
        {
            AuditLoggingService.DeviceRemoteControlAction(device, paToUse);
        }

        // The response task is returned without being awaited, so the caller decides how to wait
        // for the device's reply.
        return responseTaskCompletion.Task;
    }

    /// <summary>
    /// Invoked by the communication service for each PA remote control response; every failure is
    /// logged and none is thrown back to the caller.
    /// </summary>
    public void OnRemoteControlResponseFromPa(ApplicationDbContext context, ProtocolAdapterRemoteControlResponse paRemoteControlResponse)
    {
        if (paRemoteControlResponse is null)
        {
            Log.Error("Received empty remote control response from protocol adapter");
            return;
        }

        try
        {
            // A missing key means the timeout already removed the request, the same response
            // arrived twice, or the response is for a request this instance never made.
            if (!ActiveProtocolAdapterRemoteControlRequests.TryRemove((paRemoteControlResponse.ProtocolAdapterInternalId,
                    paRemoteControlResponse.RequestId), out (TaskCompletionSource<RemoteHttpResponseMessage> taskCompletion,
                    CancellationTokenSource cts) remoteControlRequestTuple))
            {
                Log.Warning("Unexpected remote control response from protocol adapter '{ProtocolAdapterInternalId}' with request id {RequestId}", paRemoteControlResponse.ProtocolAdapterInternalId, paRemoteControlResponse.RequestId);
                return;
            }

            (TaskCompletionSource<RemoteHttpResponseMessage> responseTaskCompletion, CancellationTokenSource cancellationTokenSource) = remoteControlRequestTuple;
            // Disposing the source after removal releases its pending timeout, so OnRequestTimeOut
            // cannot act on this request later.
            cancellationTokenSource?.Dispose();
            if (responseTaskCompletion.Task.IsCanceled)
            {
                // Task was cancelled due to a timeout. So, let's drop this response.
                return;
            }

            try
            {
                // The payload is JSON. Malformed content throws and faults the caller's task
                // through the catch below, and a JSON null passes through as a null result.
                RemoteHttpResponseMessage? paResponse = JsonSerializer.Deserialize<RemoteHttpResponseMessage>(paRemoteControlResponse.RemoteControlResponseResource);
                responseTaskCompletion.SetResult(paResponse!);
            }
            catch (Exception e)
            {
                responseTaskCompletion.SetException(e);
                Log.Error(e, "Exception occurred for remote control RequestId {RequestId}: {EMessage}", paRemoteControlResponse.RequestId, e.Message);
            }
        }
        // Just catch any exception while processing the response because the processed status is not of much importance to PA.
        catch (Exception ex)
        {
            Log.Error(ex, "Exception occurred when attempting to create remote control response for protocol adapter {ProtocolAdapterInternalId}: {EMessage}",
                paRemoteControlResponse.ProtocolAdapterInternalId, ex.Message);
        }
    }

    /// <summary>
    /// Runs when the 30-second token fires. If a response has already removed the entry, TryRemove
    /// fails and nothing happens.
    /// </summary>
    private void OnRequestTimeOut(string paInternalId, uint requestId)
    {
        if (ActiveProtocolAdapterRemoteControlRequests.TryRemove((paInternalId, requestId),
                out (TaskCompletionSource<RemoteHttpResponseMessage> taskCompletion, CancellationTokenSource cts) remoteControlRequestTuple))
        {
            (TaskCompletionSource<RemoteHttpResponseMessage> taskCompletion, CancellationTokenSource cancellationTokenSource) = remoteControlRequestTuple;
            // Cancelling with the request's own token lets an awaiting caller see a cancellation
            // tied to that timeout.
            taskCompletion.TrySetCanceled(cancellationTokenSource.Token);
            cancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Builds the device URL from the device type's template and the device's active address, then
    /// resolves the caller's suffix against it. Missing type, no remote control support and missing
    /// address each throw a different error.
    /// </summary>
    private Uri ConstructRemoteControlUri(IDevice device, string suffix)
    {
        if (device.DeviceTypeId is null)
        {
            throw new InvalidStateException(ErrorCode.DeviceRemoteControlInvalidDeviceArgument,
                $"Cannot find semantic entity with device id '{device.Id}'");
        }

        DeviceType? deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId, true);

        if (deviceType is null)
        {
            throw new EntityNotFoundException(ErrorCode.DeviceRemoteControlInvalidDeviceArgument, device.DeviceTypeId.Value,
                $"Device type {device.DeviceTypeId.Value} is not available");
        }

        if (deviceType.RemoteControlCapability == RemoteControlCapability.None)
        {
            throw new EntityNotFoundException(ErrorCode.DeviceRemoteControlInvalidDeviceArgument, device.Id,
                $"Remote control is not supported by device id '{device.Id}'");
        }

        string? ipAddress = device.ActiveIpAddress;
        if (ipAddress is null)
        {
            throw new EntityNotFoundException(ErrorCode.DeviceRemoteControlMissingIpAddress, device.Id,
                $"Remote control IP-address has not been found for device id '{device.Id}'");
        }

        Uri baseUri = new(deviceType.RemoteControlTemplate.Replace("{host}", ipAddress));

        Uri remoteControlUri = new(baseUri, suffix);

        if (Uri.Compare(baseUri, remoteControlUri, UriComponents.SchemeAndServer | UriComponents.UserInfo,
                UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) != 0)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceRemoteControlInvalidDeviceArgument, nameof(suffix),
                $"Remote control endpoint must stay on the device address of device id '{device.Id}'");
        }

        return remoteControlUri;
    }
}
