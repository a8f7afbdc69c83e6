/*
 * Contract for the general device service. It covers setup from AppSettings, discovery and state
 * reads, device actions (reboot, factory reset, shutdown, test print, settings change, firmware,
 * certificate and file downloads), and a set of hooks for injecting action failures and timeouts
 * by id. Most members are asynchronous and take an optional cancellation token, though several do
 * not.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.GenericSim;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

/// <summary>
/// Defines method for a service providing generic interaction with devices simulated by this application.
/// </summary>
public interface IDeviceService
{
    void InitializeDevices(AppSettings settingsConfig);

    Task<IEnumerable<GeneralInfo>> DiscoverDevicesAsync(CancellationToken cancellationToken = default);

    Task<Device> GetDeviceStateAsync(string deviceId, CancellationToken cancellationToken = default);

    Task<List<Device>> GetAllDeviceStatesAsync();

    Task<bool> RebootDeviceAsync(string deviceId, CancellationToken cancellationToken = default);

    Task<bool> FactoryResetAsync(FactoryResetBody body, string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// partialDownload defaults to false, so callers that omit it ask for a full download.
    /// </summary>
    Task<bool> InstallFirmwareUpdateAsync(DownloadFileBody body, string deviceId, string deviceType, bool partialDownload = false);

    Task<bool> SearchDevicesAsync(int maxNumberNewDevices, string serverAddress, CancellationToken cancellationToken = default);

    Task<bool> ShutdownDeviceAsync(string deviceId, CancellationToken cancellationToken = default);

    Task<bool> PrintTestPageAsync(string deviceId, CancellationToken cancellationToken = default);

    Task<Settings> ChangeSettingsAsync(Dratavo.IoT.Simulators.Common.GenericSim.SettingsRequestBody body, string deviceId, CancellationToken cancellationToken = default);

    Task<bool> UpdateCertificatesAsync(UpdateCertificatesBody body, string deviceId, string deviceType, CertificateFormat format);

    Task<bool> ValidateCertificateBase64(UpdateCertificatesInBase64Body body, string deviceId);

    /// <summary>
    /// Returns bool? instead of bool, so besides true and false a caller can receive null and must
    /// handle that third outcome.
    /// </summary>
    Task<bool?> UpdateConnectRootCertificateAsync(UpdateConnectRootCertificateBody body, string deviceId, string deviceType, CancellationToken cancellationToken = default);

    Task<bool> UpdateWebhookCertificateAsync(UpdateWebhookCertificateBody body, string deviceId, string deviceType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every parameter after body is optional. Omitting them passes a null device id and type,
    /// FileDownloadType.firmware and a full download. The nullable result again allows null besides
    /// true and false.
    /// </summary>
    Task<bool?> DownloadFileAsync(DownloadFileBody body, string deviceId = null, string deviceType = null, FileDownloadType type = FileDownloadType.firmware, bool partialDownload = false);

    Task<bool> InstallCertificateAsync(PushCertificateBody body, string deviceId, CancellationToken cancellationToken = default);

    Task PushDeviceStateAsync(RequestDeviceIdMap request, CancellationToken token);

    Task UpdateConnectRootCertificate();

    void ConfigureErrorAlert(int period);

    Task<List<Device>> ObtainDeviceAsync(ObtainDeviceRequest request, CancellationToken cancellationToken = default);

    Task<bool> DropUsedDeviceAsync(string deviceId, CancellationToken cancellationToken);

    /// <summary>
    /// Failure injection works in pairs: SetActionFailure and SetActionTimeOut mark an id, and
    /// ShouldActionFail and ShouldActionTimeOut are later asked about an id. Here the parameter is
    /// named messageId, while the other three take actionId.
    /// </summary>
    void SetActionFailure(string messageId);

    Task<bool> ShouldActionFail(string actionId);

    void SetActionTimeOut(string actionId);

    /// <summary>
    /// Returns a plain Task with no value, so any effect shows only through when the task completes
    /// or whether it throws.
    /// </summary>
    Task ShouldActionTimeOut(string actionId);

    /// <summary>
    /// Synchronous, unlike most members. It builds a Response from a description and an ErrorId.
    /// </summary>
    Response BuildErrorResponse(string description, ErrorId dEVICE_STATE_ERROR);
}
