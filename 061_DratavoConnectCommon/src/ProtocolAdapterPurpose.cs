/*
 * Enums describing protocol adapters: the purpose an adapter serves, its update progress, its
 * instance state and its connection status.
 */
namespace Dratavo.Connect.Common
{
    /// <summary>
    /// DeviceCommunication is an alias with the same value, 0, as DeviceManagement, so the two
    /// names compare equal.
    /// </summary>
    public enum ProtocolAdapterPurpose
    {
        DeviceManagement,
        DirectPrint,
        // Name of the column default in the protocol-adapter mapping.
        DeviceCommunication = DeviceManagement
    }

    public enum ProtocolAdapterUpdateStatus
    {
        Unknown,
        InProgress,
        UpToDate,
        Failed,
        NeedsUpdate,
        PreparingForUpdate,
        Disconnected,
    }

    public enum ProtocolInstanceState
    {
        NotConfigured,
        NotRunning,
        Running
    }
    
    /// <summary>
    /// Numbered in declaration order from Disconnected at 0, so a stored number maps back only
    /// while this order stays.
    /// </summary>
    public enum ProtocolStatus
    {
        Disconnected,
        Connected,
        Initialized,
        OnHold,
        OnlineWarning,
    }
}
