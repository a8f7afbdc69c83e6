using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.FailureManager;
using Dratavo.IoT.Simulators.Common.FailureManager.FailureGenerators;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models.Alerts;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Services.SimulatorSettings;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace  Dratavo.IoT.Simulators.GenericThermal.Services
{
    /// <summary>
    /// Simulated device file handling: downloads files, firmware and certificates, fakes timeouts
    /// and failures through the counter failure generator, and reports each outcome as an alert on
    /// the channel of the given protocol.
    /// </summary>
    public class FileService : IFileService
    {
        private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IChannelService channelService;
        private readonly IFailureSettingsService _failureSettingsService;
        /// <summary>
        /// Static, so the options set by InitDownloadFileOptions are shared by every FileService
        /// instance. They stay null until that method has run once.
        /// </summary>
        private static DownloadFileOptions downloadFileOptions;
        private static CertificateHandler certificateHandler = new CertificateHandler("ConnectRootCertificate");
        private Func<Task> downloadCallback = null;
        private CounterFailureGenerator countFailureGenerator;
        /// <summary>
        /// File service constructor
        /// </summary>
        /// <param name="channelService">channelService <see cref="IChannelService"/></param>
        public FileService(IChannelService channelService, IFailureSettingsService failureSettingsService, IFailureManager failureManager)
        {
            this.channelService = channelService;
            _failureSettingsService = failureSettingsService;
            countFailureGenerator = failureManager.GetGenerator<CounterFailureGenerator>();
        }
        /// <summary>
        /// Must run before the first download, because DownloadFile passes the static options
        /// through to the simulator download.
        /// </summary>
        public void InitDownloadFileOptions(AppSettings settingsConfig)
        {
            FileService.downloadFileOptions = new DownloadFileOptions();
            FileService.downloadFileOptions.WriteToDisk = settingsConfig.WriteToDiskForFileDownloadAction;
            FileService.downloadFileOptions.TimeoutHttpClientSeconds = settingsConfig.FileDownloadHttpClientTimeoutSeconds;
            FileService.downloadFileOptions.FileDownloadDelayMillis = settingsConfig.FileDownloadDelayMillis;
            FileService.downloadFileOptions.DeleteFileAfterWritingToDisk = settingsConfig.DeleteFileAfterWritingToDisk;

            // Init FailureConfig for File Downloading
            _failureSettingsService.SetDownloadFailureConfig(new DownloadFailureBody()
            {
                SimulateFileDownloadFailureOnceAfterSteps = settingsConfig.SimulateFileDownloadFailureOnceAfterSteps,
                SimulateFileDownloadTimeoutOnceAfterSteps = settingsConfig.SimulateFileDownloadTimeoutOnceAfterSteps,
                SimulateRecurringFileDownloadFailure = settingsConfig.SimulateRecurringFileDownloadFailure
            });
        }

        /// <summary>
        /// This method is used to Download Certificates
        /// </summary>
        /// <param name="body">Update Certificates Body <see cref="UpdateCertificatesBody"/></param>
        /// <param name="protocol">Supported Communication Types <see cref="Protocol"/></param>
        /// <param name="deviceId">device Id <see cref="string"/></param>
        /// <param name="deviceType">device Type <see cref="string"/></param>
        /// <param name="format">Certificate format <see cref="CertificateFormat"/></param>
        /// <returns> Whether the Certificates was downloaded or not</returns>
        public async Task<bool> DownloadCertificatesAsync(UpdateCertificatesBody body, Protocol protocol, string deviceId, string deviceType, CertificateFormat format)
        {
            // The root certificate is optional. When it is given it is fetched first, and any
            // result other than true, including a timeout's null, stops the whole update.
            if (body.caUrl != null)
            {
                var downloadCaBody = new DownloadFileBody()
                {
                    url = body.caUrl
                };
                bool? resultCA = await DownloadFileAsync(downloadCaBody, protocol, deviceId, deviceType, FileDownloadType.RootCertificate).ConfigureAwait(false);
                if (resultCA != true)
                {
                    return false;
                }
            }

            if (format != CertificateFormat.PKCS12)
            {
                if (body.clientUrl != null && body.clientKeyUrl != null)
                {
                    var downloadClientBody = new DownloadFileBody()
                    {
                        url = body.clientUrl
                    };
                    bool? resultClient = await DownloadFileAsync(downloadClientBody, protocol, deviceId, deviceType, FileDownloadType.ClientCertificate).ConfigureAwait(false);
                    // Any result other than true, including a timeout's null, stops the update.
                    if (resultClient != true)
                    {
                        return false;
                    }

                    var downloadClientKeyBody = new DownloadFileBody()
                    {
                        url = body.clientKeyUrl
                    };
                    bool? resultClientKey = await DownloadFileAsync(downloadClientKeyBody, protocol, deviceId, deviceType, FileDownloadType.ClientKeyCertificate).ConfigureAwait(false);
                    if (resultClientKey != true)
                    {
                        return false;
                    }
                }
                else
                {
                    // Exactly one of the pair was given. The update fails with an alert typed
                    // after whichever url is present, since the client certificate and its key
                    // must come together. When both are absent nothing is done and the update can
                    // still succeed.
                    if (body.clientUrl != null || body.clientKeyUrl != null)
                    {
                        FileDownloadType type = (body.clientUrl != null) ? FileDownloadType.ClientCertificate : FileDownloadType.ClientKeyCertificate;
                        await SendDownloadFileFailAlertAsync(body.clientUrl ?? body.clientKeyUrl, protocol, deviceId, deviceType, type);
                        return false;
                    }
                }
            }
            else
            {
                // PKCS12 carries the key inside the client file, so only clientUrl is used and
                // clientKeyUrl is ignored.
                if (body.clientUrl != null)
                {
                    var downloadClientBody = new DownloadFileBody()
                    {
                        url = body.clientUrl
                    };
                    bool? resultClient = await DownloadFileAsync(downloadClientBody, protocol, deviceId, deviceType, FileDownloadType.PKCS12Certificate).ConfigureAwait(false);
                    if (resultClient != true)
                    {
                        return false;
                    }
                }
                else
                {
                    // clientUrl is null on this branch, so the alert carries clientKeyUrl, or null
                    // when neither was given.
                    await SendDownloadFileFailAlertAsync(body.clientUrl ?? body.clientKeyUrl, protocol, deviceId, deviceType, FileDownloadType.PKCS12Certificate);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method is used to Download a File
        /// </summary>
        /// <param name="body">Download File Request Body <see cref="DownloadFileBody"/></param>
        /// <param name="protocol">Supported Communication Types <see cref="Protocol"/></param>
        /// <param name="deviceId">device Id <see cref="string"/></param>
        /// <param name="deviceType">device Type <see cref="string"/></param>
        /// <param name="type">Download File Type <see cref="FileDownloadType"/></param>
        /// <param name="partialDownload">Boolean Variable to indicate partial download <see cref="bool"/></param>
        /// <returns>Download File Result, null on timeout</returns>
        public async Task<bool?> DownloadFileAsync(DownloadFileBody body, Protocol protocol, string deviceId = null, string deviceType = null, FileDownloadType type = FileDownloadType.Unknown, bool partialDownload = false)
        {
            var url = body.url;
            // A null or empty url yields false with no alert sent, unlike a failed download.
            if (url == null || string.IsNullOrEmpty(url.ToString()))
            {
                Logger.Warning("Empty url");
                return false;
            }

            // Only absolute http or https addresses go on to download. Anything else returns false
            // with no alert.
            if (!Uri.TryCreate(url.ToString(), UriKind.Absolute, out var uriResult)
                || (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
            {
                Logger.Warning("string {S} is not a valid url", url.ToString());
                return false;
            }
            return await ExecuteFileDownloadAsync(uriResult, protocol, deviceId, deviceType, type, partialDownload).ConfigureAwait(false);
        }

        /// <summary>
        /// This method is used to Execute Downloading The File.
        /// It returns null when a timeout is emulated.
        /// It Sends the File Downloading Alert for the Success and Failure Cases.
        /// </summary>
        /// <param name="uriResult">The URL of The File</param>
        /// <param name="protocol">Supported Communication Types <see cref="Protocol"/></param>
        /// <param name="deviceId">device Id <see cref="string"/></param>
        /// <param name="deviceType">device Type <see cref="string"/></param>
        /// <param name="type">Download File Type <see cref="FileDownloadType"/></param>
        /// <param name="partialDownload">Boolean Variable to indicate partial download <see cref="bool"/></param>
        /// <returns>Download File Result, null on timeout</returns>
        public async Task<bool?> ExecuteFileDownloadAsync(Uri uriResult, Protocol protocol, string deviceId, string deviceType, FileDownloadType type, bool partialDownload)
        {
            // The download runs on a thread-pool task, and the elapsed time it logs covers only
            // the download and its alerts.
            return await Task.Run(async () =>
            {
                var sw = Stopwatch.StartNew();
                Logger.Information("Starting File download for {DeviceId}", deviceId);

                bool? result = await DownloadFile(uriResult, protocol, deviceId, deviceType, type, partialDownload).ConfigureAwait(false);
                sw.Stop();

                // Maps the three-way result to a log label: true is Success, false is Failure and
                // null is Timeout.
                string resultString = result.HasValue ? (result.Value ? "Success" : "Failure") : "Timeout";
                Logger.Information("File download completed for {DeviceId}. Result: {ResultString}, Took: {Round}ms", deviceId, resultString, sw.TotalMilliseconds().Round(3));
                return result;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// This method is used to Install the Firmware and Send the Installation Alert
        /// </summary>
        /// <param name="body">Firmware Request Body Object <see cref="DownloadFileBody"/></param>
        /// <param name="protocol">Supported Communication Types <see cref="Protocol"/></param>
        /// <param name="deviceId">device Id <see cref="string"/></param>
        /// <param name="deviceType">device Type <see cref="string"/></param>
        /// <param name="partialDownload">Boolean Variable to indicate partial download <see cref="bool"/></param>
        /// <returns>Device Installation Status <see cref="bool"/></returns>
        public async Task<bool> InstallFirmwareAsync(DownloadFileBody body, Protocol protocol, string deviceId, string deviceType, bool partialDownload = false)
        {
            var downloadBody = new DownloadFileBody()
            {
                url = body.url
            };
            bool? result = await DownloadFileAsync(downloadBody, protocol, deviceId, deviceType, FileDownloadType.Firmware, partialDownload).ConfigureAwait(false);

            // A timeout gives false without sending a firmware alert. Only a real success or
            // failure is reported.
            if (result == null)
            {
                return false;
            }

            NotificationAlert alert = new NotificationAlert();
            if (result == true)
            {
                alert.eventId = NotificationAlertID.FIRMWARE_INSTALLATION_SUCCESS;
                alert.description = "Firmware Update successful for device: " + deviceId;
                alert.eventType = (protocol == Protocol.HTTPS) ? EventType.HTTPS_INFORMATION_EVENT : EventType.MQTT_INFORMATION_EVENT;
                alert.deviceId = deviceId;
                alert.deviceType = deviceType;
                Logger.Information("Firmware Update successful for device: {DeviceId}", deviceId);
            }
            else
            {
                alert.eventId = NotificationAlertID.FIRMWARE_INSTALLATION_FAILURE;
                alert.description = "Firmware Update fail. Device with id " + deviceId + " not found.";
                alert.deviceId = deviceId;
                alert.eventType = (protocol == Protocol.HTTPS) ? EventType.HTTPS_FAILURE_EVENT : EventType.MQTT_FAILURE_EVENT;
                alert.deviceType = deviceType;
                Logger.Warning("Firmware Update fail. Device with id {DeviceId} not found.", deviceId);
            }
            this.channelService.SendAlert(alert, protocol);
            // Passes the download result through, so the method returns true only when the
            // firmware download succeeded.
            return result.Value;
        }

        public void UpdateDownloadCallback(Func<Task> callback)
        {
            this.downloadCallback = callback;
        }

        /// <summary>
        /// This method is used to Send The File Download Failure Alert
        /// </summary>
        /// <param name="uri">File Url</param>
        /// <param name="protocol">Supported Communication Types <see cref="Protocol"/></param>
        /// <param name="deviceId">device Id <see cref="string"/></param>
        /// <param name="deviceType">device Type <see cref="string"/></param>
        /// <param name="type">Download File Type <see cref="FileDownloadType"/></param>
        private async Task SendDownloadFileFailAlertAsync(Uri uri, Protocol protocol, string deviceId, string deviceType, FileDownloadType type = FileDownloadType.Unknown)
        {
            var alert = new NotificationAlert()
            {
                deviceId = deviceId,
                deviceType = deviceType,
                eventType = (protocol == Protocol.HTTPS) ? EventType.HTTPS_FAILURE_EVENT : EventType.MQTT_FAILURE_EVENT,
                description = $"Download failed for url {uri}",
                timestamp = DateTimeOffset.UtcNow,
                eventId = type switch
                {
                    FileDownloadType.RootCertificate => NotificationAlertID.ROOT_CERTIFICATE_DOWNLOAD_FAILURE,
                    FileDownloadType.ClientCertificate => NotificationAlertID.CLIENT_CERTIFICATE_DOWNLOAD_FAILURE,
                    FileDownloadType.ClientKeyCertificate => NotificationAlertID.CLIENT_CERTIFICATE_DOWNLOAD_FAILURE,
                    FileDownloadType.PKCS12Certificate => NotificationAlertID.CLIENT_CERTIFICATE_DOWNLOAD_FAILURE,
                    _ => NotificationAlertID.FILE_DOWNLOAD_FAILURE,
                }
            };
            await this.channelService.SendAlertAsync(alert, protocol);
            Logger.Warning(
                "Download failed for url {Uri} for device id {DeviceId}",
                uri,
                deviceId);
        }

        /// <summary>
        /// This method is used to Send The File Download Success Alert
        /// </summary>
        /// <param name="uri">File Url</param>
        /// <param name="protocol">Supported Communication Types <see cref="Protocol"/></param>
        /// <param name="deviceId">device Id <see cref="string"/></param>
        /// <param name="deviceType">device Type <see cref="string"/></param>
        /// <param name="type">Download File Type <see cref="FileDownloadType"/></param>
        private async Task SendDownloadFileSuccessAlertAsync(Uri uri, Protocol protocol, string deviceId, string deviceType, FileDownloadType type = FileDownloadType.Unknown)
        {
            // A client certificate's success alert is held back. The following client key download
            // sends the single client-certificate success alert for the pair.
            if (type == FileDownloadType.ClientCertificate)
            {
                Logger.Information("Download success for url {Uri} - client certificate. Alert not sent. Waiting for Client Key download.", uri);
                return;
            }

            var alert = new NotificationAlert()
            {
                deviceId = deviceId,
                deviceType = deviceType,
                eventType = (protocol == Protocol.HTTPS) ? EventType.HTTPS_INFORMATION_EVENT : EventType.MQTT_INFORMATION_EVENT,
                description = $"Download success for url {uri} to Memory",
                timestamp = DateTimeOffset.UtcNow,
                eventId = type switch
                {
                    FileDownloadType.RootCertificate => NotificationAlertID.ROOT_CERTIFICATE_DOWNLOAD_SUCCESS,
                    FileDownloadType.ClientKeyCertificate => NotificationAlertID.CLIENT_CERTIFICATE_DOWNLOAD_SUCCESS,
                    FileDownloadType.PKCS12Certificate => NotificationAlertID.CLIENT_CERTIFICATE_DOWNLOAD_SUCCESS,
                    _ => NotificationAlertID.FILE_DOWNLOAD_SUCCESS
                }
            };
            await this.channelService.SendAlertAsync(alert, protocol).ConfigureAwait(false);
            Logger.Information("Download success for url {Uri} to Memory", uri);
        }

        /// <summary>
        /// This method is used to Download The File, emulating timeouts and failures when configured,
        /// and to Send the File Downloading Alert for the Success and Failure Cases.
        /// </summary>
        /// <param name="uri">File Url</param>
        /// <param name="protocol">Supported Communication Types <see cref="Protocol"/></param>
        /// <param name="deviceId">device Id <see cref="string"/></param>
        /// <param name="deviceType">device Type <see cref="string"/></param>
        /// <param name="type">Download File Type <see cref="FileDownloadType"/></param>
        /// <param name="partialDownload">Boolean Variable to indicate partial download <see cref="bool"/></param>
        /// <returns>Download File Result, null on timeout</returns>
        private async Task<bool?> DownloadFile(Uri uri, Protocol protocol, string deviceId, string deviceType, FileDownloadType type = FileDownloadType.Unknown, bool partialDownload = false)
        {
            // Certificate checking is hooked in only for https addresses; plain http uses the
            // handler as it is.
            var handler = new HttpClientHandler();
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                handler.ServerCertificateCustomValidationCallback = FileService.certificateHandler.VerifyCertificate;
            }

            // Both generators are tested before either result is used, so each call advances both
            // counters even when the timeout wins. A timeout takes precedence over a failure on
            // the same step.
            bool isTimeoutFailure = this.countFailureGenerator.TestIfFailure(FailureSettingsService.downloadTimeoutFailureGeneratorKey);
            bool isDownloadFailFailure = this.countFailureGenerator.TestIfFailure(FailureSettingsService.downloadFailFailureGeneratorKey);
            if (isTimeoutFailure)
            {
                Logger.Information("Timeout emulation");
                // A timeout returns null and sends no alert, so callers can tell it apart from a
                // plain failure, which always sends one.
                return null;
            }
            else if (isDownloadFailFailure)
            {
                Logger.Error("Failed to download {S} for {DeviceId} because Simulating File Download Failure", uri.ToString(), deviceId);
                await SendDownloadFileFailAlertAsync(uri, protocol, deviceId, deviceType, type);
                return false;
            }
            else
            {
                var downloadFile = await Simulator.DownloadFile(uri, deviceId, downloadFileOptions, false).ConfigureAwait(false);
                if (downloadFile)
                {
                    await SendDownloadFileSuccessAlertAsync(uri, protocol, deviceId, deviceType, type);
                    Logger.Information("Download success for url {Uri} to Memory", uri);
                    if (downloadCallback != null)
                    {
                        await downloadCallback();
                    }
                    // The callback runs at most once. It is cleared after the first successful
                    // download and is not touched on failure or timeout, so it stays armed until a
                    // download succeeds.
                    downloadCallback = null;

                    return true;
                }
                else
                {
                    await SendDownloadFileFailAlertAsync(uri, protocol, deviceId, deviceType, type);
                    return false;
                }
            }
        }

        public bool UpdateWebhookCertificate(UpdateWebhookCertificateBody body)
        {
            try
            {
                // Overwrites the stored webhook certificate, then rebuilds the channel's HTTP
                // client so it loads the new file.
                var target = Path.Combine(LocalSettings.Paths.GetPathConnect(), "Simulators.GenericThermal", "Certificates", "whrCert.pem");
                // Content that is not valid Base64 throws here and is reported as false, before
                // anything is written.
                var bytes = Convert.FromBase64String(body.content);
                File.WriteAllBytes(target, bytes);
                channelService.InitHttpClient(updateCert: true);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not save webhook certificate");
                return false;
            }
            return true;
        }

        public async Task<bool> InstallCertificateAsync(PushCertificateBody body)
        {
            try
            {
                var filePath = LocalSettings.Paths.GetTempFilePath();
                // The pushed certificate is written to a temporary file and deleted straight away,
                // so the method only checks that the content decodes and can be written. Nothing
                // is kept.
                var cert = File.Open(filePath, FileMode.Create);
                var bytes = Convert.FromBase64String(body.Content);
                using (var ms = new MemoryStream(bytes))
                {
                    await ms.CopyToAsync(cert);
                }
                cert.Close();

                File.Delete(filePath);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to install certificate");
                return false;
            }
            return true;
        }
    }
}
