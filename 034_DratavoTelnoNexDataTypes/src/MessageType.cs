/*
 * Numeric identifiers for message kinds, with explicit values and gaps between groups. Each
 * message class passes one of them, cast to int, to its base constructor; for example, ServerAdmin
 * is 40, ServerStatus is 41 and ServerConnectionRebalance is 54.
 */
namespace Dratavo.TelnoNex.DataTypes
{
    public enum MessageType : uint
    {
        AckError = 21,
        DeviceInfo = 22,
        DeviceConfig = 23,
        DeltaPackageList = 24,
        FileBlock = 25,
        InstallStatus = 26,
        DeviceMessage = 27,
        DeviceScript = 28,
        PingServer = 29,
        FileInfo = 30,
        DirectoryInfo = 31,
        DeviceNotify = 32,
        BinaryData = 33,
        DirectoryRequest = 34,
        Lbs = 35,
        Alert = 36,
        DeviceUnenroll = 37,
        DeviceRequestData = 38,
        OsManagement = 39,
        ServerAdmin = 40,
        ServerStatus = 41,
        DeviceStatus = 42,
        DeviceAdmin = 43,
        DeviceList = 44,
        RuleChangedNotify = 45,
        SendMessageToDevices = 46,
        SendScriptToDevice = 47,
        ExchangeFile = 48,
        DeviceRegistration = 49,
        SendScriptToDevices = 50,
        PrepareForRemoteControl = 51,
        ClientInfo = 52,
        PackageUsageNotification = 53,
        ServerConnectionRebalance = 54,
        RemoteCall = 55,

        ProcessJobs = 60,
        ProcessFileSyncJob = 61,

        ContentInfo = 80,
        ContentSync = 81,
        ContentSyncBlock = 82,
        /// <summary>
        /// StartRemoteControlMsg uses 100 and StartTunnellingMsg uses 102.
        /// </summary>
        StartRemoteControl = 100,
        RemoteControlLog = 101,
        StartTunnelling = 102,

        IpcCommand = 120,

        FileRedirect = 140,
        FileRequest = 141,

        DynamicPackageInfo = 230,
        InsightBaseMsg = 240,
        InsightLastMsg = 250,
        Mux = 251,
        VpnMsg = 252,
        HoneywellRml = 255
    }
}
