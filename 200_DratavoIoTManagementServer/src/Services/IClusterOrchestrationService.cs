/*
 * Declares how the management server takes part in a cluster. Callers register callbacks for user
 * logoff, health checks and component-list changes, and read the known components and this
 * instance's host name. They also call async operations for component registration,
 * preferred-instance selection, maintenance broadcast, health state, SQL Server connection
 * updates, reboot and certificate change. Each Register method has an UnRegister counterpart that
 * takes the same parameter types.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Cluster;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IClusterOrchestrationService
{
    void RegisterLogoffUsersHandler(Action logoffUsersHandler);
    void UnRegisterLogoffUsersHandler(Action logoffUsersHandler);

    /// <summary>
    /// Both health-check callbacks are passed together. One starts a check and returns nothing; the
    /// other returns the current HealthStatusInternalView. UnRegisterHealthCheckHandlers takes the
    /// same pair.
    /// </summary>
    void RegisterHealthCheckHandlers(Action healthCheckStartRequested, Func<HealthStatusInternalView> healthCheckStatusRequested);
    void UnRegisterHealthCheckHandlers(Action healthCheckStartRequested, Func<HealthStatusInternalView> healthCheckStatusRequested);
    /// <summary>
    /// The component-list handler is asynchronous: it receives the updated List of
    /// ClusterComponentInfo and returns a Task.
    /// </summary>
    void RegisterComponentListUpdatedHandler(Func<List<ClusterComponentInfo>, Task> componentListUpdatedHandler);
    void UnRegisterComponentListUpdatedHandler(Func<List<ClusterComponentInfo>, Task> componentListUpdatedHandler);
    List<ClusterComponentInfo> Components { get; }
    List<ClusterComponentInfo> AllComponents { get; }
    string InstanceHostName { get; }
    Task<BroadcastResult> NotifyMaintenanceModeEnabledAsync(int periodSec);
    Task<bool> RegisterNewComponentAsync(ClusterComponentInfo info);
    Task DefinePreferredInstanceAsync(string componentId);
    bool IsStandbyMode { get; }
    Task RegisterProtocolAdapterConnectionStateChanged(string componentId, ComponentType type,bool isConnected);
    Task SaveHealthStateAsync(HealthStatusInternalView healthStatus);

    Task<List<ClusterManagementServerConnectedPa>> ConnectedProtocolAdaptersAsync();

    Task RunHealthCheckAsync();
    Task<IEnumerable<HealthStatusInternalView>> GetHealthStatusAsync();
    List<Common.HealthCheck.CertificateData> GetCertificateList();
    Task<bool> RemoveNotActiveComponentAsync(string componentId, bool shouldThrow = false);
    Task<SqlServerConnectionUpdateResult> UpdateSqlServerConnectionInfoAsync(SqlServerConnectionUpdateInfo newConnectionInfo);
    /// <summary>
    /// delayBeforeRebootSec is nullable, so a call may give no delay value.
    /// </summary>
    Task RebootUnderlyingComponentAsync(int? delayBeforeRebootSec, bool logoffUsers);
    Task TriggerClusterCertificateChangeAsync();
}
