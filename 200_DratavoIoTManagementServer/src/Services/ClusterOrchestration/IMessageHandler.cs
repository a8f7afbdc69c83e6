using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    /// <summary>
    /// Numeric ids are sent over the wire. Do not renumber existing members, because both sides of
    /// the cluster must agree on them.
    /// </summary>
    public enum OrchestrationMessageTypeId
    {
        /// <summary>
        /// This message type means that remote side processed previous message
        /// and it is OK to proceed. The actual response intentionally cloned request with `TypeId` changed.
        /// </summary>
        Ok = 1,

        /// <summary>
        /// Sent from MS -> boss to boss -> MS to notify connected MS of key parameters of all existing MS in cluster.
        /// Also used internally by MS and Boss to notify about ComponentClusterMode changed.
        /// Similarly, if ISME is not present boss looks for other MS in cluster and sets it to preferred.
        /// 
        /// Request: MS -> Boss: ManagementServer info
        /// Response: Boss -> MS: List of all MS updated
        /// </summary>
        Hello = 2,

        /// <summary>
        /// Sent both ways to notify that boss or MS are running and okay.
        /// Also sent by MS to notify boss about certain state of MS (Maintenance Mode, average bandwidth) 
        /// 
        /// Ping: Boss or MS -> Boss or MS
        /// </summary>
        Ping = 4,

        /// <summary>
        /// Sent from boss to MS to notify it.
        /// 
        /// Ping: Boss -> MS 
        /// </summary>
        Pong = 5,

        /// <summary>
        /// Sent from MS to boss to notify that MS has enabled or disabled maintenance mode.
        /// This is necessary to renegotiate preferred MS and eventually switch to a different one.
        /// 
        /// Ping: MS -> Boss 
        /// </summary>
        MaintenanceModeEnabled = 6,

        /// <summary>
        /// Sent from MS to Boss to notify that DB is not reachable.
        /// To avoid scenario for recovering processes in maintenance mode.
        /// Boss should send a response which would tell about passive MS(s) and than handle this on MS side.
        /// 
        /// Ping: MS -> Boss 
        /// </summary>
        DbConnectionLost = 8,

        /// <summary>
        /// Sent from MS to Boss to notify that DB is reachable again.
        /// 
        /// Ping: MS -> Boss 
        /// </summary>
        DbConnectionRecovered = 10,

        /// <summary>
        /// Sent from MS to Boss to notify that service start health check and that MS is in maintenance mode.
        /// 
        /// Ping: MS -> Boss 
        /// </summary>
        HealthCheckStartRequested = 12,

        /// <summary>
        /// Sent from MS to Boss to notify CCP about the status of HealthCheck operation.
        /// 
        /// Ping: MS -> Boss 
        /// </summary>
        HealthCheckStatusRequested = 14,

        /// <summary>
        /// Sent from MS -> Boss to synchronize app settings with all active MSs, the boss will issue an equivalent 
        /// SyncAppSettings message to other MSs and store the value in the M_AppSettings_Sync table 
        /// for synchronization upon deactivated MSs restoration after downtime.
        /// 
        /// Request: MS -> Boss: SyncAppSettings with a key-value pair for the setting in request.Metadata
        /// Response: Boss -> MS: An positive response value if sync was successful, error-level application event otherwise
        /// </summary>
        SyncAppSettings = 16,
        /// <summary>
        /// Reply to SyncAppSettings, numbered as the request id plus one (16 + 1 = 17).
        /// </summary>
        SyncAppSettingsResult = 17,

        /// <summary>
        /// Sent from MS -> Boss to validate app settings across all active MSs. The requesting management server
        /// will receive an error if the settings do not match on any of the other active ones.
        /// 
        /// Request: MS -> Boss: ValidateAppSettings
        /// Response: Boss -> MS: A positive response value if successful, error otherwise
        /// </summary>
        ValidateAppSettings = 18,
        /// <summary>
        /// Reply to ValidateAppSettings, numbered as the request id plus one (18 + 1 = 19).
        /// </summary>
        ValidateAppSettingsResult = 19
    }

    /// <summary>
    /// Values combine bitwise. For example, 3 means both notify the boss of the lost database and
    /// reload the component.
    /// </summary>
    [Flags]
    public enum OrchestrationResponseAction
    {
        /// <summary>
        /// 0 - no action
        /// </summary>
        None                  = 0,

        /// <summary>
        /// 1 - notify boss about database connection lost event
        /// </summary>
        NotifyBossDbConnectionLost = 1,

        /// <summary>
        /// 2 - reload component
        /// </summary>
        ReloadComponent              = 1 << 1,
    }

    /// <summary>
    /// A handler returns both a reply to send back and the local actions the caller must carry out.
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Processes message and returns a response message of type Ok, if message has been successfully processed
        /// or a response message with error information.
        ///
        /// Any component may send any given message except for message with response flag. Errors reported
        /// in MessageResults of OrchestrationPayload.
        /// </summary>
        Task<(OrchestrationMessage response, OrchestrationResponseAction actions)> ProcessOrchestrationMessageAsync(OrchestrationMessage message);
    }
}
