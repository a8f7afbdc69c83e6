using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Cluster;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service to manage the cluster and its orchestration.
/// </summary>
public interface IClusterOrchestrationService
{
    /// <summary>
    /// Registers a handler to logoff users gracefully when needed. <see cref="ClusterSharedConfig.DefaultGracefulLogoffTimeoutSec"/>
    /// </summary>
    void RegisterLogoffUsersHandler(Action logoffUsersHandler);
    /// <summary>
    /// Unregisters a handler to logoff users gracefully when needed.
    /// </summary>
    void UnRegisterLogoffUsersHandler(Action logoffUsersHandler);

    /// <summary>
    /// Register action to be performed when the health check starts or is requested.
    /// </summary>
    void RegisterHealthCheckHandlers(Action healthCheckStartRequested,
        Func<HealthStatusInternalView> healthCheckStatusRequested);
    /// <summary>
    /// Unregister action to be performed when the health check starts or is requested.
    /// </summary>
    void UnRegisterHealthCheckHandlers(Action healthCheckStartRequested,
        Func<HealthStatusInternalView> healthCheckStatusRequested);

    /// <summary>
    /// Registers a handler triggered when the list of active/inactive connectivity components is updated.
    /// Components are not checked. It caches the results for determined period from passed configs.
    /// <see cref="ClusterSharedConfig.DefaultComponentCacheExpirationSec"/>
    /// </summary>
    void RegisterComponentListUpdatedHandler(Func<List<ClusterComponentInfo>, Task> componentListUpdatedHandler);

    /// <summary>
    /// Unregisters a handler triggered when the list of active/inactive connectivity components is updated.
    /// </summary>
    void UnRegisterComponentListUpdatedHandler(Func<List<ClusterComponentInfo>, Task> componentListUpdatedHandler);

    /// <summary>
    /// Components list from the DB.
    /// <remarks> Contains only active components that ping the DB in the defined period.</remarks>
    /// <see cref="ClusterSharedConfig.DefaultForceUpdateComponentListSec" /> period is defined by <see cref="LicensedFeatures.ClusterTimeoutSec"/>
    /// </summary>
    List<ClusterComponentInfo> Components { get; }
    /// <summary>
    /// Components list from the DB.
    /// <remarks> Contains all components recordered in the DB</remarks>
    /// <see cref="ClusterSharedConfig.DefaultForceUpdateComponentListSec" /> period is defined by <see cref="LicensedFeatures.ClusterTimeoutSec"/>
    /// </summary>
    List<ClusterComponentInfo> AllComponents { get; }

    /// <summary>
    /// Current instance hostname for clustering and node management which can be set from cluster dialog
    /// </summary>
    string InstanceHostName { get; }

    /// <summary>
    /// Broadcasts maintenance period mode to all the components
    /// </summary>
    /// <param name="periodSec">Maintenance period in seconds</param>
    /// <returns>Contains data for tracking the broadcasting result across instances</returns>
    Task<BroadcastResult> NotifyMaintenanceModeEnabledAsync(int periodSec);
    /// <summary>
    /// Verifies and registers new component in the DB
    /// </summary>
    /// <returns>True if the component was registered otherwise False</returns>
    Task<bool> RegisterNewComponentAsync(ClusterComponentInfo info);
    /// <summary>
    /// Defines the preferred instance to be active. This is a request to the lowest instance to hand it over to passed instance<br/>
    /// The lowest instance id just marks itself as regular member making it eligable to be boss instance
    /// </summary>
    /// <remarks>This approach allows to handover active instance role from the server when it's needed.</remarks>
    Task DefinePreferredInstanceAsync(string componentId);
    /// <summary>
    /// Indicates if the current instance is in standby mode
    /// </summary>
    bool IsStandbyMode { get; }
    /// <summary>
    /// Registers connection state change of protocol adapter
    /// </summary>
    Task RegisterProtocolAdapterConnectionStateChanged(string componentId, ComponentType type, bool isConnected);
    /// <summary>
    /// Saves the health status of the instance
    /// </summary>
    Task SaveHealthStateAsync(HealthStatusInternalView healthStatus);
    /// <summary>
    /// Retrives the list of connected protocol adapters
    /// </summary>
    Task<List<ClusterManagementServerConnectedPa>> ConnectedProtocolAdaptersAsync();
    /// <summary>
    /// Runs the health check explicitly
    /// </summary>
    Task RunHealthCheckAsync();
    /// <summary>
    /// Returns the health status of the instances from the DB
    /// </summary>
    Task<IEnumerable<HealthStatusInternalView>> GetHealthStatusAsync();
    /// <summary>
    /// Returns the certificate data held by the orchestration service.
    /// </summary>
    List<CertificateData> GetCertificateList();
    /// <summary>
    /// Removes the component from the DB if it's not active
    /// </summary>
    /// <param name="shouldThrow">throws an exception if the component is active</param>
    /// <returns>True if the component was removed otherwise False</returns>
    Task<bool> RemoveNotActiveComponentAsync(string componentId, bool shouldThrow = false);

    /// <summary>
    /// Updates the connection info (e.g. for failover)
    /// </summary>
    Task<SqlServerConnectionUpdateResult> UpdateSqlServerConnectionInfoAsync(SqlServerConnectionUpdateInfo newConnectionInfo);
    /// <summary>
    /// Reboots underlying platform. It's either a docker container or a process itself
    /// In case of docker it relies on docker restart policy to start the container again
    /// </summary>
    /// <param name="delayBeforeRebootSec">Delay timeout before reboot if the value is null or zero then it's immediate</param>
    /// <param name="logoffUsers">Indicates if the UI user should be logged off before reboot</param>
    Task RebootUnderlyingComponentAsync(int? delayBeforeRebootSec, bool logoffUsers);

    /// <summary>
    /// Triggers cluster to update server and PA certificates by distributing the cluster orchestration and sending them to PAs
    /// </summary>
    Task TriggerClusterCertificateChangeAsync();
}
