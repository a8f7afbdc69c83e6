using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.IoT.Simulators.Common.GenericSim;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

/// <summary>
/// Defines method for a service providing interaction with bluetooth devices.
/// </summary>
public interface IBluetoothDeviceService
{
    /// <summary>
    /// Builds the Bluetooth device set from settings; call this before any lookup.
    /// </summary>
    void InitializeDevices(AppSettings settingsConfig);

    BluetoothDevice GetDevice(string deviceId);

    /// <summary>
    /// Returns discovery results in the Bluetooth response format; GetAllDevices returns the raw
    /// device list instead.
    /// </summary>
    BluetoothDiscoveryResponse GetDevices();

    List<BluetoothDevice> GetAllDevices();

    /// <summary>
    /// Configures the behavior of the service for notifying about the connection status
    /// of all bluetooth devices.
    /// </summary>
    /// <param name="periodMs">The interval in milliseconds of a notification being sent.</param>
    /// <param name="bucketSize">The size expressed in percentage of the result set of resetting
    /// the connection statuses of all devices.</param>
    void ConfigureConnectionStatusAlerts(int periodMs, int bucketSize);

    /// <summary>
    /// Device actions take the queued Operation so results can be reported against that webhook
    /// message.
    /// </summary>
    Task GetDeviceStateAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task GetDeviceFolderAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task GetDeviceCertificatesAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task RebootDeviceAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task FactoryResetAsync(string deviceId, Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests.BluetoothFactoryResetBody body, Operation operation, CancellationToken cancellationToken);

    Task InstallFirmwareAsync(string deviceId, DownloadFileBody body, Operation operation, CancellationToken cancellationToken);

    Task ShutdownDeviceAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task PrintTestPageAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    Task ChangeSettingsAsync(string deviceId, BluetoothDevice body, Operation operation, CancellationToken cancellationToken);

    Task UpdateCertificatesAsync(string deviceId, UpdateCertificatesBody body, Operation operation, CancellationToken cancellationToken);

    /// <summary>
    /// Install selects between installing and removing; the bool return reports success.
    /// </summary>
    Task<bool> UpdateRootCertificateAsync(UpdateWebhookCertificateBody body, bool install, CancellationToken cancellationToken = default);

    /// <summary>
    /// Called when a queued operation runs out of time before it ran.
    /// </summary>
    Task ActionExpiredAsync(string deviceId, Operation operation, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the devices matching the request, for the caller to claim.
    /// </summary>
    Task<List<BluetoothDevice>> ObtainDeviceAsync(ObtainDeviceRequest request, CancellationToken cancellationToken = default);
}
