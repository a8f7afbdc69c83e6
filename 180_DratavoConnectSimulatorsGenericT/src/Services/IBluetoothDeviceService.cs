/*
 * Declares the contract for a service that keeps simulated Bluetooth devices, looked up by string
 * id, and runs operations on them. InitializeDevices takes the application settings, and the other
 * members read the devices or act on one of them. Most actions take a device id, an Operation and
 * a CancellationToken and return a plain Task, so the caller gets no outcome value back. Only
 * UpdateRootCertificateAsync (a bool) and ObtainDeviceAsync (a device list) hand a result back.
 * The synchronous GetDevice, GetDevices and GetAllDevices also return values.
 */
using NSwag.Annotations;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Epson;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using System.Net.Http;
using static Dratavo.Connect.Simulators.GenericThermal.Services.ChannelService;
using static Dratavo.Connect.Simulators.GenericThermal.Services.FileService;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public interface IBluetoothDeviceService
{
    void InitializeDevices(AppSettings settingsConfig);

    BluetoothDevice GetDevice(string deviceId);

    /// <summary>
    /// Returns a BluetoothDiscoveryResponse wrapper, while GetAllDevices below returns a bare List
    /// of the same device type.
    /// </summary>
    BluetoothDiscoveryResponse GetDevices();

    List<BluetoothDevice> GetAllDevices();

    /// <summary>
    /// The period is taken in milliseconds, going by the parameter name. Both values are plain
    /// ints, so the signature sets no range on them.
    /// </summary>
    void ConfigureConnectionStatusAlerts(int periodMs, int bucketSize);

    Task GetDeviceStateAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task GetDeviceFolderAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task GetDeviceCertificatesAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task RebootDeviceAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike RebootDeviceAsync, the reset takes a BluetoothFactoryResetBody, so callers must
    /// supply reset options along with the operation.
    /// </summary>
    Task FactoryResetAsync(string deviceId, BluetoothFactoryResetBody body, Operation operation, CancellationToken cancellationToken);

    Task InstallFirmwareAsync(string deviceId, DownloadFileBody body, Operation operation, CancellationToken cancellationToken);

    Task ShutdownDeviceAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task PrintTestPageAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task ChangeSettingsAsync(string deviceId, BluetoothDevice body, Operation operation, CancellationToken cancellationToken);

    Task UpdateCertificatesAsync(string deviceId, UpdateCertificatesBody body, Operation operation, CancellationToken cancellationToken);

    /// <summary>
    /// This method takes no device id, so it is not scoped to one device. The install flag is
    /// passed separately from the body, and the bool result is the only success signal among these
    /// certificate methods.
    /// </summary>
    Task<bool> UpdateRootCertificateAsync(UpdateWebhookCertificateBody body, bool install, CancellationToken cancellationToken = default);

    /// <summary>
    /// Follows the same id, Operation and token shape as the other actions.
    /// </summary>
    Task ActionExpiredAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    /// <summary>
    /// Imports an existing device into the specified Connect tenant (Epson).
    /// </summary>
    Task<List<BluetoothDevice>> ObtainDeviceAsync(ObtainDeviceRequest request, CancellationToken cancellationToken = default);

}
