/*
 * Declares the contract for file downloads and certificate handling on simulated devices.
 * InitDownloadFileOptions takes the application settings, and UpdateDownloadCallback accepts an
 * async callback. Firmware and certificate downloads take the device id, its type and a Protocol.
 */
using NSwag.Generation.Processors.Security;
using Serilog;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using static Dratavo.Connect.Simulators.GenericThermal.Services.DeviceService;
using static Dratavo.Connect.Simulators.GenericThermal.Services.SimulatorSettings.FailureSettingsService;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public interface IFileService
{
    void InitDownloadFileOptions(AppSettings settingsConfig);

    /// <summary>
    /// The callback is a Func&lt;Task&gt;, so it is awaitable and takes no arguments.
    /// </summary>
    void UpdateDownloadCallback(Func<Task> callback);

    Task<bool> DownloadCertificatesAsync(UpdateCertificatesBody body, Protocol protocol, string deviceId, string deviceType, CertificateFormat format);

    Task<bool> InstallFirmwareAsync(
    DownloadFileBody body,
    Protocol protocol,
    string deviceId,
    string deviceType,
    bool partialDownload = false);

    /// <summary>
    /// The nullable bool result gives a third state beside true and false, so callers must handle
    /// null separately.
    /// </summary>
    Task<bool?> ExecuteFileDownloadAsync(Uri uriResult, Protocol protocol, string deviceId, string deviceType, FileDownloadType type, bool partialDownload);

    /// <summary>
    /// Synchronous and reports only success as a bool, unlike the async InstallCertificateAsync
    /// below.
    /// </summary>
    bool UpdateWebhookCertificate(UpdateWebhookCertificateBody body);

    Task<bool> InstallCertificateAsync(PushCertificateBody body);

    DeviceLogsResult GetLogs(string deviceId, long? sizeOverride, bool isBinary, CancellationToken cancellationToken);
}
