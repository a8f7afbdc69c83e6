/*
 * Contract for file download work. InitDownloadFileOptions receives AppSettings, the class holding
 * the fileDownload and failure-simulation keys. UpdateDownloadCallback swaps in a Func<Task> for
 * the service to hold. Download and install calls take the Protocol plus device id and type.
 */
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

/// <summary>
/// Defines method for a service providing perform file download operations.
/// </summary>
public interface IFileService
{
    void InitDownloadFileOptions(AppSettings settingsConfig);

    void UpdateDownloadCallback(Func<Task> callback);

    Task<bool> DownloadCertificatesAsync(UpdateCertificatesBody body, Protocol protocol, string deviceId, string deviceType, CertificateFormat format);

    Task<bool> InstallFirmwareAsync(DownloadFileBody body,
        Protocol protocol,
        string deviceId,
        string deviceType,
        bool partialDownload = false);

    /// <summary>
    /// Returns bool?, so a download can end with null as well as true or false. Unlike
    /// InstallFirmwareAsync, partialDownload has no default here and must always be passed.
    /// </summary>
    Task<bool?> ExecuteFileDownloadAsync(Uri uriResult,
        Protocol protocol,
        string deviceId,
        string deviceType,
        FileDownloadType type,
        bool partialDownload);

    bool UpdateWebhookCertificate(UpdateWebhookCertificateBody body);

    Task<bool> InstallCertificateAsync(PushCertificateBody body);
}
