namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ConnectionStatus 
    {
        /// <summary>
        /// Zero is the default before any connection check result is recorded.
        /// </summary>
        Unknown = 0,  // when connection check is never performed or we haven't received NotificationConnectionStatusMessage yet
        DeviceOnline,
        DeviceUnreachable,
        PaNotConnected,
        GatewayNotAvailable,
        PaRemoved,
        /// <summary>
        /// Timeout is last (6); add new members after it.
        /// </summary>
        Timeout
    }
}
