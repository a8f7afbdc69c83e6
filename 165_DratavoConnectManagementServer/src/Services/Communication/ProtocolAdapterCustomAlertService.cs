/*
 * Handles custom alert messages that protocol adapters send through the communication service. Run
 * registers ProcessCustomAlertMessageAsync as the listener, and Dispose removes it. Each alert
 * first resolves its protocol adapter and protocol by internal id. A positive info code then goes
 * to the info handler, which covers API reconnection in a cluster, a finished bulk device import,
 * or device connectivity changes. A positive error code goes to the error handler, which updates
 * disconnection state and sends a browser notification. Each handler logs its own exceptions
 * instead of rethrowing them.
 */
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.TransactionEngine.Communication;
using System.Text.Json;
using System.Text.Json.Nodes;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.Communication;

/// <summary>
/// Protocol adapter custom alert service.
/// </summary>
public class ProtocolAdapterCustomAlertService : IProtocolAdapterCustomAlertService, IDisposable
{
    /// <summary>
    /// The logger context is taken from the declaring type through reflection, so every entry is
    /// tagged with this class.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// ProtocolAdapterCustomAlertService constructor
    /// </summary>
    /// <param name="protocolAdaptersService">Protocol Adapters Service.</param>
    /// <param name="browserNotificationService">Browser Notification Service.</param>
    /// <param name="communicationService">Communication Service.</param>
    /// <param name="consistencyManager">Consistency Manager.</param>
    /// <param name="protocolAdapterClusterStatusService">Protocol Adapter Cluster Status Service.</param>
    /// <param name="deviceProtocolConnectionService">Device Protocol Connection Service.</param>
    public ProtocolAdapterCustomAlertService(
        IProtocolAdaptersService protocolAdaptersService,
        IBrowserNotificationService browserNotificationService,
        ICommunicationService communicationService,
        IConsistencyManager consistencyManager,
        IProtocolAdapterClusterStatusService protocolAdapterClusterStatusService,
        IDeviceProtocolConnectionService deviceProtocolConnectionService)
    {
        // The constructor only stores dependencies; no alert is handled until Run registers the
        // listener.
        ProtocolAdaptersService = protocolAdaptersService;
        BrowserNotificationService = browserNotificationService;
        CommunicationService = communicationService;
        ConsistencyManager = consistencyManager;
        ProtocolAdapterClusterStatusService = protocolAdapterClusterStatusService;
        DeviceProtocolConnectionService = deviceProtocolConnectionService;
    }

    /// <inheritdoc />
    public void Run()
    {
        // Dispose removes the listener using the same method group. Delegates made from the same
        // instance method on the same object compare equal, so the two calls pair up.
        CommunicationService.RegisterPACustomAlertEventAsyncListener(ProcessCustomAlertMessageAsync);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        CommunicationService.UnRegisterPACustomAlertEventAsyncListener(ProcessCustomAlertMessageAsync);
    }

    private IBrowserNotificationService BrowserNotificationService { get; }

    private IProtocolAdaptersService ProtocolAdaptersService { get; }

    private ICommunicationService CommunicationService { get; }

    private IConsistencyManager ConsistencyManager { get; }

    private IProtocolAdapterClusterStatusService ProtocolAdapterClusterStatusService { get; }

    private IDeviceProtocolConnectionService DeviceProtocolConnectionService { get; }

    /// <summary>
    /// Handles the custom Alert message
    /// </summary>
    /// <param name="context">Application Database Context.</param>
    /// <param name="paCustomAlert">PA Custom Alert.</param>
    public async Task ProcessCustomAlertMessageAsync(ApplicationDbContext context, PACustomAlert paCustomAlert)
    {
        Log.Debug("Processing Custom Alert message {PaCustomAlert}", paCustomAlert);

        // Both lookups run before either null check, so a missing adapter is reported even when
        // the protocol is also missing.
        var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterByInternalId(paCustomAlert.ProtocolAdapterInternalId);
        var protocol = ProtocolAdaptersService.GetProtocolByInternalId(paCustomAlert.ProtocolInternalId);

        if (protocolAdapter == null)
        {
            Log.Error("Didn't find protocol adapter with internal Id {ProtocolAdapterInternalId}.", paCustomAlert.ProtocolAdapterInternalId);
            return;
        }

        if (protocol == null)
        {
            Log.Error("Didn't find protocol with internal Id {ProtocolInternalId}.", paCustomAlert.ProtocolInternalId);
            return;
        }

        var message = paCustomAlert.Message;

        if (message == null)
        {
            Log.Error("Missing protocol adapter custom alert from protocol adapter {ProtocolAdapterInternalId}", paCustomAlert.ProtocolAdapterInternalId);
            return;
        }

        // The info and error checks are independent rather than else-branches. A message with both
        // codes above zero runs the info handler first, then the error handler. A code of zero or
        // less means that part is absent.
        if (message.InfoCode > 0)
        {
            await ProcessCustomAlertInfoCodesAsync(context, paCustomAlert, protocolAdapter, protocol).ConfigureAwait(false);
        }

        if (message.ErrorCode > 0)
        {
            await ProcessCustomAlertErrorCodesAsync(context, paCustomAlert, protocolAdapter, protocol).ConfigureAwait(false);
        }
    }

    private async Task ProcessCustomAlertInfoCodesAsync(
        ApplicationDbContext context,
        PACustomAlert paCustomAlert,
        ProtocolAdapter protocolAdapter,
        ProtocolDefinition protocol)
    {
        // Catching here keeps a failed info-code step from preventing the error-code step that
        // ProcessCustomAlertMessageAsync runs next.
        try
        {
            // Only these three info codes have an effect. A reconnection from an adapter that is
            // not a cluster member, or any other info code, falls through with nothing done.
            if (paCustomAlert.Message.InfoCode == PAInfoCode.APIInstanceReconnected)
            {
                if (protocolAdapter.IsClusterMember())
                {
                    await ProtocolAdapterClusterStatusService.UpdateClusterMemberAfterApiInstanceReconnectionAsync(protocolAdapter, protocol.Id).ConfigureAwait(false);
                }
            }
            else if (paCustomAlert.Message.InfoCode == PAInfoCode.BulkImportDevicesFinished)
            {
                ProcessCustomAlertBulkImportDevicesFinished(paCustomAlert, protocolAdapter.Name, protocol.Name);
            }
            else if (paCustomAlert.Message.InfoCode == PAInfoCode.DeviceConnectivityChanged)
            {
                await ProcessCustomAlertDeviceConnectivityChangedAsync(paCustomAlert, protocolAdapter, protocol);
            }
        }
        catch (Exception exception)
        {
            // Null-conditional access keeps the log call itself from throwing while reporting the
            // original exception.
            Log.Error(
                exception,
                "Exception when processing info-level custom alert code {MessageInfoCode} for protocol adapter {ProtocolAdapterInternalId}",
                paCustomAlert.Message?.InfoCode,
                protocolAdapter?.InternalId);
        }
    }

    private async Task ProcessCustomAlertErrorCodesAsync(
        ApplicationDbContext context,
        PACustomAlert paCustomAlert,
        ProtocolAdapter protocolAdapter,
        ProtocolDefinition protocol)
    {
        try
        {
            if (paCustomAlert.Message.ErrorCode == PAErrorCode.ApiInstanceDisconnected)
            {
                // Whether disconnection state is updated, and for which adapter, depends on
                // clustering. A standalone adapter always has its own protocol instance marked
                // disconnected.
                var updateConnectionStatusesAndClusterRelatedCaches = true;
                var affectedProtocolAdapter = protocolAdapter;

                if (protocolAdapter.IsClusterMember())
                {
                    // This status update is awaited before the availability check below, so that
                    // check sees whatever state the update set.
                    await ProtocolAdapterClusterStatusService.UpdateClusterMemberAfterApiInstanceDisconnectsAsync(protocolAdapter, protocol.Id).ConfigureAwait(false);

                    // Value throws InvalidOperationException if the id is null, and the catch
                    // below then logs it.
                    var clusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId.Value;
                    // If no member of the cluster is still Available, the cluster's own adapter
                    // becomes the affected one. If any member is Available, the disconnect is not
                    // propagated. For example, with three members and two still Available, nothing
                    // is updated. With all three unavailable, the cluster adapter's protocol
                    // instance is disconnected.
                    if (ProtocolAdaptersService.GetClusterMembers(clusterProtocolAdapterId).All(pa => pa.ClusterState != Connect.Common.Clusterization.ProtocolAdapterClusterState.Available))
                    {
                        affectedProtocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(clusterProtocolAdapterId);
                    }
                    else
                    {
                        updateConnectionStatusesAndClusterRelatedCaches = false;
                    }
                }

                if (updateConnectionStatusesAndClusterRelatedCaches)
                {
                    // The alert's instance address is combined with the affected adapter's
                    // internal id. In a cluster this is the cluster adapter's id, not the
                    // reporting member's.
                    var protocolInstance = ProtocolAdaptersService.GetProtocolInstanceByAllInternalInfo(
                        paCustomAlert.ProtocolInstanceAddress,
                        affectedProtocolAdapter.InternalId,
                        protocol.InternalId,
                        true);

                    await ConsistencyManager.OnProtocolInstanceDisconnectedAsync(context, protocolInstance, affectedProtocolAdapter, protocol, false).ConfigureAwait(false);
                }
            }

            // The notification is sent for every error code that gets this far, and it always
            // names the reporting adapter, even when the cluster adapter was the one updated.
            BrowserNotificationService.SendProtocolAdapterCustomAlertNotification(paCustomAlert.Message, protocolAdapter.Name, protocol.Name);
        }
        catch (Exception exception)
        {
            Log.Error(
                exception,
                "Exception when processing error-level custom alert code {MessageErrorCode} for protocol adapter {ProtocolAdapterInternalId}",
                paCustomAlert.Message?.ErrorCode,
                protocolAdapter?.InternalId);
        }
    }

    private async Task ProcessCustomAlertDeviceConnectivityChangedAsync(PACustomAlert paCustomAlert, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol)
    {
        // Online and offline lists are read separately. A missing key, or a value that is not a
        // JSON array, skips that list.
        var additionalData = paCustomAlert.Message.AdditionalData;

        // Taken once so both lists record the same last-contact time.
        var now = DateTimeOffset.UtcNow;

        if (additionalData.TryGetValue("OnlineProtocolInstanceIdList", out var onlineProtocolInstanceIdListObj)
            && onlineProtocolInstanceIdListObj is JsonArray onlineProtocolInstanceIdListJson)
        {
            // Each array element is a protocol instance address string, which is mapped to
            // database instance ids for this adapter and protocol.
            var onlinePaInstancesIds = JsonSerializer.Deserialize<List<string>>(onlineProtocolInstanceIdListJson, JsonSerializerUtilities.DefaultOptions);
            var onlineProtocolInstanceIds = GetProtocolInstanceIdsForPa(onlinePaInstancesIds, protocolAdapter, protocol);

            await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdatesByProtocolInstanceIdsAsync(onlineProtocolInstanceIds, ConnectionStatusEvent.ProtocolInstanceConnected);

            // The final flag differs between the two lists: true for the online instances here,
            // false for the offline ones below.
            DeviceProtocolConnectionService.UpdateDeviceLastContactTimeByProtocolInstanceIds(onlineProtocolInstanceIds, now, true);
        }

        if (additionalData.TryGetValue("OfflineProtocolInstanceIdList", out var offlineProtocolInstanceIdListObj)
            && offlineProtocolInstanceIdListObj is JsonArray offlineProtocolInstanceIdListJson)
        {
            var offlinePaInstancesIds = JsonSerializer.Deserialize<List<string>>(offlineProtocolInstanceIdListJson, JsonSerializerUtilities.DefaultOptions);
            var offlineProtocolInstanceIds = GetProtocolInstanceIdsForPa(offlinePaInstancesIds, protocolAdapter, protocol);

            await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdatesByProtocolInstanceIdsAsync(offlineProtocolInstanceIds, ConnectionStatusEvent.ProtocolInstanceDisconnected);

            DeviceProtocolConnectionService.UpdateDeviceLastContactTimeByProtocolInstanceIds(offlineProtocolInstanceIds, now, false);
        }
    }

    private IEnumerable<int> GetProtocolInstanceIdsForPa(IList<string> protocolInstanceAddresses, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol)
    {
        // Addresses with no matching protocol instance are dropped. For example, if "a" maps to
        // instance id 7 and "b" to nothing, ["a","b"] yields {7}. The query is deferred, so each
        // consumer that enumerates the result repeats the lookups; the connectivity handler passes
        // it to two service calls.
        return protocolInstanceAddresses
            .Select(a => ProtocolAdaptersService.GetProtocolInstanceByAllInternalInfo(
                a,
                protocolAdapter.InternalId,
                protocol.InternalId,
                true))
            .Where(pi => pi != null)
            .Select(pi => pi.Id);
    }

    private void ProcessCustomAlertBulkImportDevicesFinished(PACustomAlert paCustomAlert, string paName, string protocolName)
    {
        // The counts start at zero, and int.TryParse also sets zero on failure. A missing key
        // therefore gives 0, and so does an unparsable value: text "12" gives 12, while "abc"
        // gives 0.
        var bulkImportDevicesTotalCount = 0;
        var bulkImportDevicesFailureCount = 0;

        var additionalData = paCustomAlert.Message.AdditionalData;
        if (additionalData.TryGetValue("BulkImportDevicesTotalCount", out var totalCountValue))
        {
            // The value's text form is parsed, so a count reaches the notification only when its
            // text is a plain integer.
            int.TryParse(totalCountValue.ToString(), out bulkImportDevicesTotalCount);
        }

        if (additionalData.TryGetValue("BulkImportDevicesFailureCount", out var failureCountValue))
        {
            int.TryParse(failureCountValue.ToString(), out bulkImportDevicesFailureCount);
        }

        // The alert's own message text is passed along with the counts and the adapter and
        // protocol names.
        BrowserNotificationService.SendProtocolBulkImportDevicesFinishedNotification(
            bulkImportDevicesTotalCount,
            bulkImportDevicesFailureCount,
            paCustomAlert.Message.Message,
            paName,
            protocolName);
    }
}
