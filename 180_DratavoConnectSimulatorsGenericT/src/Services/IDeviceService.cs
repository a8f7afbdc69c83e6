using NSwag.Generation.Processors.Security;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Response = Dratavo.Connect.Simulators.Common.GenericSim.Response;
using Error = Dratavo.Connect.Simulators.Common.GenericSim.Error;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using System.Collections.Generic;
using static Dratavo.Connect.Simulators.GenericThermal.Services.ChannelService;
using static Dratavo.Connect.Simulators.GenericThermal.Services.FileService;
using static Dratavo.Connect.Simulators.GenericThermal.Services.SimulatorSettings.FailureSettingsService;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

/// <summary>
/// Contract for generic simulated devices; the bool results report whether an action succeeded for
/// an existing device.
/// </summary>
public interface IDeviceService
{
    /// <summary>
    /// Initialize with predefined devices from configurations
    /// </summary>
    void InitializeDevices(AppSettings settingsConfig);

    /// <summary>
    /// Discovers connected ports with SLCD or OPOS device and retrieves its Name, Model, SerialNumber and Manufacturer
    /// </summary>
    /// <returns> List of Devices Detected </returns>
    Task<IEnumerable<GeneralInfo>> DiscoverDevicesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Get device info
    /// </summary>
    Task<Device> GetDeviceStateAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get device info for all devices
    /// </summary>
    /// <returns>List of Devices</returns>
    Task<List<Device>> GetAllDeviceStatesAsync();

    /// <summary>
    /// Reboot a provided Connect Device if they exists
    /// </summary>
    Task<bool> RebootDeviceAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes all the data on a provided device if they exists
    /// </summary>
    Task<bool> FactoryResetAsync(FactoryResetBody body, string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Forces a device to prepare for shutdown so that it can be powered down without losing the data in memory just before shut down (if it can)
    /// </summary>
    /// <param name="deviceId">The ID of the device to shutdown. Device must exist</param>
    /// <returns>Boolean represents if the shutdown was successful or not</returns>
    Task<bool> ShutdownDeviceAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Send command to printer to print a test page
    /// </summary>
    /// <param name="deviceId">The ID of the device to print test page. Device must exist and be supported</param>
    /// <returns>Boolean represents if the test page printing was successful or not</returns>
    Task<bool> PrintTestPageAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Changes settings on a provided Connect Device if they exists
    /// </summary>
    Task<Settings> ChangeSettingsAsync(SettingsRequestBody body, string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Set partialDownload to simulate an interrupted transfer; the device type selects how the
    /// firmware is handled.
    /// </summary>
    Task<bool> InstallFirmwareUpdateAsync(DownloadFileBody body, string deviceId, string deviceType, bool partialDownload = false);

    /// <summary>
    /// Add or update devices in device store and return discovered devices with code and message
    /// </summary>
    Task<bool> SearchDevicesAsync(int maxNumberNewDevices, string serverAddress, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates certificate on a given device
    /// </summary>
    Task<bool> UpdateCertificatesAsync(UpdateCertificatesBody body, string deviceId, string deviceType, CertificateFormat format);

    /// <summary>
    /// Validate a Base64 string on a given device
    /// </summary>
    Task<bool> ValidateCertificateBase64(UpdateCertificatesInBase64Body body, string deviceId);

    /// <summary>
    /// Updates webhook certificate on a given device
    /// </summary>
    Task<bool?> UpdateConnectRootCertificateAsync(UpdateConnectRootCertificateBody body, string deviceId, string deviceType, CancellationToken cancellationToken = default);


    /// <summary>
    /// Returns a plain bool, unlike UpdateConnectRootCertificateAsync, whose nullable result allows
    /// a third outcome.
    /// </summary>
    Task<bool> UpdateWebhookCertificateAsync(UpdateWebhookCertificateBody body, string deviceId, string deviceType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every argument after the body is optional. A null result means an outcome that is neither
    /// success nor failure.
    /// </summary>
    Task<bool?> DownloadFileAsync(DownloadFileBody body, string deviceId = null, string deviceType = null, FileDownloadType type = default, bool partialDownload = false);

    Task<bool> InstallCertificateAsync(PushCertificateBody body, string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pushes state for the devices named in the request map; takes a required cancellation token.
    /// </summary>
    Task PushDeviceStateAsync(RequestDeviceIdMap request, CancellationToken token);

    /// <summary>
    /// Takes no device id, so it applies to the root certificate for the simulator as a whole.
    /// </summary>
    Task UpdateConnectRootCertificate();

    /// <summary>
    /// sizeOverride, when set, replaces the normal log size, and isBinary selects a binary log
    /// instead of text.
    /// </summary>
    DeviceLogsResult GetLogs(string deviceId, long? sizeOverride, bool isBinary, CancellationToken cancellationToken);

    /// <summary>
    /// Sets the period between error alerts.
    /// </summary>
    void ConfigureErrorAlert(int period);

    /// <summary>
    /// Imports devices into the specified Connect tenant (Epson).
    /// </summary>
    Task<List<Device>> ObtainDeviceAsync(ObtainDeviceRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes a device that has already been obtained, so it can be obtained again.
    /// </summary>
    Task<bool> DropUsedDeviceAsync(string deviceId, CancellationToken cancellationToken);

    /// <summary>
    /// Marks an action so that ShouldActionFail reports it as failing. The argument name differs
    /// from the other three methods, but all four take the same kind of id.
    /// </summary>
    void SetActionFailure(string messageId);

    Task<bool> ShouldActionFail(string actionId);

    /// <summary>
    /// Marks an action so that ShouldActionTimeOut delays it.
    /// </summary>
    void SetActionTimeOut(string actionId);

    Task ShouldActionTimeOut(string actionId);


    /// <summary>
    /// Builds an error Response from a description and an error id.
    /// </summary>
    Response BuildErrorResponse(string description, ErrorId dEVICE_STATE_ERROR);
}
