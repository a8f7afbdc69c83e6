/*
 * Device connection states. Connected and Disconnected alias 1 and 2, so Enum.ToString on those
 * values may return either name, and Enum.GetValues lists those values twice. Every other value is
 * unique, up to WaitingOnPing at 15.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ConnectionStatus
    {
        Unknown = 0,
        DeviceOnline,
        DeviceUnreachable,
        PaNotConnected,
        GatewayNotAvailable,
        PaRemoved,
        Timeout,
        // Names DeviceTemplate (and the management server) use for the same two states.
        Connected = DeviceOnline,
        Disconnected = DeviceUnreachable,
        CANNOT_BE_DETERMINED = 7,
        Connecting = 8,
        DisconnectOnControlLost = 9,
        DisconnectOnSessionTimeout = 10,
        Idle = 11,
        MUTED = 12,
        Offline = 13,
        RELEVANT = 14,
        WaitingOnPing = 15,
    }
}
