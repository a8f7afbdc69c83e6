namespace Dratavo.Connect.Simulators.Common.GenericSim;

/// <summary>
/// Error codes the simulated printers (generic thermal, Bluetooth-bridged and Sato) put in their
/// error replies.
/// </summary>
public enum ErrorId
{
    InternalError,
    ActionNotSupported,
    DeviceNotFound,
    NoDeviceFound,
    GetDeviceFailure,
    SearchDevicesFailure,
    RebootDeviceFailure,
    RebootFailed,
    ShutdownDeviceFailure,
    ShutdownFailed,
    FactoryResetFailure,
    FactoryResetFailed,
    PrintTestPageFailure,
    PrintTestPageFailed,
    SetSettingsFailure,
    ChangeSettingsFailed,
    UpdateCertificateFailure,
    UpdateCertificatesFailed,
    InstallCertificateFailure,
    InstallFsCertFailed,
    DownloadFirmwareFailure,
    InstallFirmwareFailed,
    InstallFirmwareFileNotFound,
    DownloadLogsFailure,
    channelUnknown,
    subscribeErrorUnknown
}
