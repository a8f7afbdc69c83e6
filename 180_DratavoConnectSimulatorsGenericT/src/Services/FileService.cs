/*
 * Simulates a device's file actions: downloading certificates, firmware and other files over HTTP
 * or HTTPS, storing pushed certificates, and streaming generated log files. Every download passes
 * from DownloadCertificatesAsync or InstallFirmwareAsync through DownloadFileAsync, which checks
 * the URL, and ExecuteFileDownloadAsync, which times the call, into the private DownloadFile.
 * DownloadFile consults the counter failure generator for simulated timeouts and failures, then
 * calls Simulator.DownloadFile and reports the outcome as an alert through the channel service.
 * Results have three states: true for success, false for failure, and null for a simulated
 * timeout. InitDownloadFileOptions fills the static download options and log configuration that
 * downloads and GetLogs read, so it has to run first.
 */
using System.Buffers;
using System.IO.Pipelines;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models;
using Dratavo.Connect.Simulators.GenericThermal.Models.Alerts;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Services.SimulatorSettings;

namespace Dratavo.Connect.Simulators.GenericThermal.Services
{
    using System.Buffers.Text;
    using System.Diagnostics;
    using System.Numerics;
    using System.Reflection;
    using System.Reflection.Metadata;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using Dratavo.Connect.Common.Certificate;
    using Protocol = Dratavo.Connect.Simulators.GenericThermal.Helpers.Protocol;
    using Common.FailureManager;
    using Common.FailureManager.FailureGenerators;
    using Microsoft.AspNetCore.Mvc;
    using static SimulatorSettings.FailureSettingsService;
    using static Common.FailureManager.FailureGenerators.CounterFailureGenerator;

    public class FileService : IFileService
    {
        private static readonly ILogger Logger = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static and shared by every instance; its VerifyCertificate becomes the server
        /// certificate validation callback for HTTPS downloads.
        /// </summary>
        private static CertificateHandler certificateHandler = new CertificateHandler("ConnectRootCertificate");
        private readonly IChannelService channelService;
        private readonly IFailureSettingsService _failureSettingsService;
        /// <summary>
        /// Static, so the most recent InitDownloadFileOptions call sets the options for every
        /// instance, not just the one it was called on.
        /// </summary>
        private static DownloadFileOptions downloadFileOptions;
        /// <summary>
        /// Static and read by GetLogs without a null check, so GetLogs throws if
        /// InitDownloadFileOptions has not run.
        /// </summary>
        private static DeviceLogsConfiguration deviceLogsConfig;
        /// <summary>
        /// A one-shot hook that runs after the next successful download and is then cleared; failed
        /// or timed-out downloads leave it in place.
        /// </summary>
        private Func<Task> downloadCallback;
        /// <summary>
        /// Fetched once in the constructor; DownloadFile asks it, by key, whether to simulate a
        /// timeout or a failure on each download.
        /// </summary>
        private CounterFailureGenerator countFailureGenerator;

        public FileService(IChannelService channelService, IFailureSettingsService failureSettingsService, IFailureManager failureManager)
        {
            this.channelService = channelService;
            this._failureSettingsService = failureSettingsService;
            countFailureGenerator = failureManager.GetGenerator<CounterFailureGenerator>();
        }

        /// <summary>
        /// Copies the app settings into the static download options passed to
        /// Simulator.DownloadFile, and hands the three failure-simulation settings to the failure
        /// settings service.
        /// </summary>
        public void InitDownloadFileOptions(AppSettings settingsConfig)
        {
            downloadFileOptions = new DownloadFileOptions
            {
                WriteToDisk = settingsConfig.WriteToDiskForFileDownloadAction,
                TimeoutHttpClientSeconds = settingsConfig.FileDownloadHttpClientTimeoutSeconds,
                FileDownloadDelayMillis = settingsConfig.FileDownloadDelayMillis,
                DeleteFileAfterWritingToDisk = settingsConfig.DeleteFileAfterWritingToDisk,
            };

            _failureSettingsService.SetDownloadFailureConfig(new DownloadFailureBody()
            {
                SimulateFileDownloadFailureOnceAfterSteps = settingsConfig.SimulateFileDownloadFailureOnceAfterSteps,
                SimulateFileDownloadTimeoutOnceAfterSteps = settingsConfig.SimulateFileDownloadTimeoutOnceAfterSteps,
                SimulateRecurringFileDownloadFailure = settingsConfig.SimulateRecurringFileDownloadFailure,
            });
            deviceLogsConfig = settingsConfig.DeviceLogsConfiguration;
        }

        /// <summary>
        /// Downloads the optional root CA first, then the client files for the chosen format, and
        /// stops with false at the first failure. Returns true when nothing needed downloading, for
        /// example when all three URLs are null under ServerUrl.
        /// </summary>
        public async Task<bool> DownloadCertificatesAsync(UpdateCertificatesBody body, Protocol protocol, string deviceId, string deviceType, CertificateFormat format)
        {
            if (body.caUrl != null)
            {
                var downloadBody = new DownloadFileBody()
                {
                    url = body.caUrl
                };

                // Comparing with true treats both false and a null timeout result as failure.
                if (await DownloadFileAsync(downloadBody, protocol, deviceId, deviceType, FileDownloadType.RootCertificate).ConfigureAwait(false) != true)
                {
                    return false;
                }
            }

            // Generate client certificate
            switch (format)
            {
                // ServerUrl and any format not listed below share this branch.
                case CertificateFormat.ServerUrl:
                default:
                    // The client certificate is downloaded before the key, and both URLs must be
                    // present. A failure or timeout on either one ends the method with false.
                    if (body.clientUrl != null && body.clientKeyUrl != null)
                    {
                        var downloadBody = new DownloadFileBody()
                        {
                            url = body.clientUrl
                        };
                        if (await DownloadFileAsync(downloadBody, protocol, deviceId, deviceType, FileDownloadType.ClientCertificate).ConfigureAwait(false) != true)
                        {
                            return false;
                        }

                        var downloadKeyBody = new DownloadFileBody()
                        {
                            url = body.clientKeyUrl
                        };

                        if (await DownloadFileAsync(downloadKeyBody, protocol, deviceId, deviceType, FileDownloadType.ClientKey).ConfigureAwait(false) != true)
                        {
                            return false;
                        }
                    }
                    else if (!((body.clientUrl == null && body.clientKeyUrl == null)))
                    {
                        var type = body.clientUrl != null ? FileDownloadType.ClientCertificate : FileDownloadType.ClientKey;
                        await SendDownloadFileFailAlertAsync(body.clientUrl ?? body.clientKeyUrl, protocol, deviceId, deviceType, type);
                        return false;
                    }
                    break;

                // ACME needs only the client certificate URL; clientKeyUrl is never downloaded
                // here.
                case CertificateFormat.ACMEServerUrl:
                    if (body.clientUrl != null)
                    {
                        var downloadBody = new DownloadFileBody()
                        {
                            url = body.clientUrl
                        };

                        if (await DownloadFileAsync(downloadBody, protocol, deviceId, deviceType, FileDownloadType.ACMEClientCertificate).ConfigureAwait(false) != true)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // clientUrl is null in this branch, so the alert carries clientKeyUrl,
                        // which may also be null.
                        await SendDownloadFileFailAlertAsync(body.clientUrl ?? body.clientKeyUrl, protocol, deviceId, deviceType, FileDownloadType.ACMEClientCertificate);
                        return false;
                    }
                    break;
            }

            return true;
        }

        public async Task<bool?> DownloadFileAsync(DownloadFileBody body, Protocol protocol, string deviceId = null, string deviceType = null, FileDownloadType type = FileDownloadType.Invalid, bool partialDownload = false)
        {
            var url = body.url;
            if (url == null || string.IsNullOrEmpty(url.ToString()))
            {
                Logger.Warning("Empty url");
                return false;
            }

            if (Uri.TryCreate(url.ToString(), UriKind.Absolute, out var uriResult) &&
                (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
            {
                return await this.ExecuteFileDownloadAsync(uriResult, protocol, deviceId, deviceType, type, partialDownload).ConfigureAwait(false);
            }
            else
            {
                Logger.Warning("string {S} is not a valid url", url.ToString());
                return false;
            }
        }

        /// <summary>
        /// Runs the download on the thread pool and logs its duration. The null result is labelled
        /// "Timeout", matching the simulated timeout in DownloadFile.
        /// </summary>
        public async Task<bool?> ExecuteFileDownloadAsync(Uri uriResult, Protocol protocol, string deviceId, string deviceType, FileDownloadType type, bool partialDownload)
        {
            return await Task.Run(async () =>
            {
                var sw = Stopwatch.StartNew(); // starts immediately

                Logger.Information("Starting File download for {DeviceId}", deviceId);
                var result = await this.DownloadFile(uriResult, protocol, deviceId, deviceType, type, partialDownload).ConfigureAwait(false);
                
                sw.Stop();
                var resultString = result.HasValue ? (result.Value ? "Success" : "Failure") : "Timeout";
                Logger.Information("File download completed for {DeviceId}. Result: {ResultString}, Took: {Round}ms", deviceId, resultString, sw.TotalMilliseconds().Round(3));
                return result;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies only the URL into a fresh body, downloads it as FirmwareDownload, then sends a
        /// firmware installation alert on top of the download alert DownloadFile has already sent.
        /// A timeout (null) returns false with no firmware alert.
        /// </summary>
        public async Task<bool> InstallFirmwareAsync(DownloadFileBody body, Protocol protocol, string deviceId, string deviceType, bool partialDownload = false)
        {

            var bodyFile = new DownloadFileBody()
            {
                url = body.url
            };
            var result = await DownloadFileAsync(bodyFile, protocol, deviceId, deviceType, FileDownloadType.FirmwareDownload, partialDownload).ConfigureAwait(false);
            if (!result.HasValue)
            {
                return false;
            }

            var notificationAlert = new NotificationAlert();
            if (result == true)
            {
                notificationAlert.eventId = NotificationAlertID.FIRMWARE_INSTALLATION_SUCCESS;
                notificationAlert.description = $"Firmware Update successful for device: {deviceId}";
                // WEBSOCKET uses INFO and ERROR event types, while other protocols use INFORMATION
                // and WARNING; the other alert builders below follow the same mapping.
                notificationAlert.eventType = protocol == Protocol.WEBSOCKET ? EventType.INFO : EventType.INFORMATION;
                notificationAlert.deviceId = deviceId;
                notificationAlert.deviceType = deviceType;

                Logger.Information("Firmware Update successful for device: {DeviceId}", deviceId);

            }
            else
            {
                notificationAlert.eventId = NotificationAlertID.FIRMWARE_INSTALLATION_FAILURE;
                notificationAlert.description = $"Firmware Update fail. Device with id {deviceId} not found.";

                notificationAlert.deviceId = deviceId;
                notificationAlert.eventType = protocol == Protocol.WEBSOCKET ? EventType.ERROR : EventType.WARNING;
                notificationAlert.deviceType = deviceType;

                Logger.Warning("Firmware Update fail. Device with id {DeviceId} not found.", deviceId);
            }
            // Uses the synchronous SendAlert, unlike the awaited SendAlertAsync used for download
            // alerts.
            this.channelService.SendAlert(notificationAlert, protocol);

            return result.Value;
        }

        /// <summary>
        /// Replaces any callback that has not run yet; only the latest one fires on the next
        /// success.
        /// </summary>
        public void UpdateDownloadCallback(Func<Task> callback)
        {
            this.downloadCallback = callback;
        }

        /// <summary>
        /// Decodes the base64 content and overwrites a fixed whrCert.pem file under the Connect
        /// path, then reinitialises the channel's HTTP client. Any exception, such as a
        /// FormatException on bad base64 or an IO error, is logged and gives false.
        /// </summary>
        public bool UpdateWebhookCertificate(UpdateWebhookCertificateBody body)
        {
            try
            {
                string filePath = Path.Combine(Dratavo.Connect.Common.LocalSettings.Paths.GetPathConnect(), "Simulators.GenericThermal", "Certificates", "whrCert.pem");
                byte[] data = Convert.FromBase64String(body.content);
                File.WriteAllBytes(filePath, data);

                // Reset the client so it can use the newest certificate
                this.channelService.InitHttpClient(true);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not save webhook certificate");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decodes the content, writes it to a temporary file, then deletes that file, so nothing
        /// is kept after the call. The result reports only whether the decode and write succeeded.
        /// </summary>
        public async Task<bool> InstallCertificateAsync(PushCertificateBody body)
        {
            try
            {
                string filePath = Dratavo.Connect.Common.LocalSettings.Paths.GetTempFilePath();

                using FileStream fileStream = System.IO.File.Open(filePath, FileMode.Create);
                byte[] data = Convert.FromBase64String(body.Content);

                using var memoryStream = new MemoryStream(data);
                await memoryStream.CopyToAsync(fileStream);

                // Closes the stream explicitly so the file is released before File.Delete; the
                // using declaration would otherwise close it only at the end of the scope.
                fileStream.Close();
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to install certificate");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the requested size against the configured bounds, fills one pooled block once,
        /// and returns a result whose WriteBodyAsync writes that block over and over until
        /// targetSize bytes have gone out. With a 4096-byte chunk and a target of 10000 binary
        /// bytes, it writes 4096, 4096 and then 1808 bytes.
        /// </summary>
        public DeviceLogsResult GetLogs(string deviceId, long? sizeOverride, bool isBinary, CancellationToken cancellationToken)
        {
            // Zero is allowed. A target of 0 skips the write loop, but the block is still returned
            // and the pipe completed.
            const int MIN_FILE_LENGTH_BYTE = 0; // bytes

            int DefaultMaxLength = deviceLogsConfig.MaxFileSizeBytes;
            int DefaultLength = deviceLogsConfig.DefaultFileSizeBytes;
            int DefaultChunkSize = deviceLogsConfig.ChunkSizeBytes;

            // Without an override, the configured default size is used and is checked against the
            // same bounds.
            var targetSize = sizeOverride ?? DefaultLength;
            int blockLengthBytes = DefaultChunkSize;

            if (targetSize < MIN_FILE_LENGTH_BYTE || targetSize > DefaultMaxLength)
            {
                throw new ArgumentOutOfRangeException($"File size has invalid value. Min is {MIN_FILE_LENGTH_BYTE} max is {DefaultMaxLength}");
            }
            // Reused memory blocks for the file content.
            var pool = ArrayPool<byte>.Shared;
            // Rent may return a larger array, so every use slices the block to blockLengthBytes.
            byte[] block = pool.Rent(blockLengthBytes);
            string deviceLogsContentType;
            string fileName;

            // Fills the first block with the log content in the descriptor format,
            // but the blob doesn't have to entirely consist of tihs block.
            if (isBinary)
            {
                deviceLogsContentType = "application/binary";
                fileName = $"{deviceId}-logs.bin";

                // Random bytes are generated once; the same bytes repeat through the whole body.
                Random.Shared.NextBytes(block.AsSpan(0, blockLengthBytes));
            }
            else
            {
                deviceLogsContentType = "text/plain";
                fileName = $"{deviceId}-logs.log";

                string line = $"[{DateTime.UtcNow:O}] Device {deviceId} log entry...\n";
                // blockLengthBytes becomes the UTF-8 byte count of one line, so the text body is
                // that line repeated, with the last copy cut off wherever targetSize ends.
                blockLengthBytes = System.Text.Encoding.UTF8.GetBytes(line, 0, line.Length, block, 0);
            }

            Log.Debug("Preparing logs result for {DeviceId}, size={Size}, binary={IsBinary}", deviceId, targetSize, isBinary);
            // Now we supply the callback for the body writing and
            // wrap it with the reusable memory buffer.
            return new DeviceLogsResult
            {
                FileName = fileName,
                ContentType = deviceLogsContentType,
                ContentLength = targetSize,
                WriteBodyAsync = async (PipeWriter writer, CancellationToken ct) =>
                {
                    // Counted down in each invocation. The shared block goes back to the pool in
                    // finally, so after the first invocation it no longer belongs to this result.
                    long remaining = targetSize;
                    try
                    {
                        // Write the remaining (arbitrary) data to the pipe.
                        while (remaining > 0 && !ct.IsCancellationRequested)
                        {
                            // The cast is safe because the minimum never exceeds blockLengthBytes,
                            // which is an int.
                            int toWrite = (int)Math.Min(blockLengthBytes, remaining);
                            writer.Write(block.AsSpan(0, toWrite));
                            remaining -= toWrite;

                            // Flushing after each chunk applies the pipe's backpressure.
                            // IsCompleted means the reader has stopped, so writing further would
                            // serve no purpose.
                            FlushResult flushResult = await writer.FlushAsync(ct);
                            if (flushResult.IsCompleted || flushResult.IsCanceled)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and swallowed, including cancellation from FlushAsync,
                        // so the caller never sees them; the finally still runs.
                        Log.Error(ex, "Errored when streaming log: {Message}", ex.Message);
                    }
                    finally
                    {
                        pool.Return(block);
                        // Always complete the pipe, otherwise Kestrel will keep the connection open.
                        await writer.CompleteAsync();
                    }
                    return;
                },
            };
        }


        /// <summary>
        /// Builds a failure alert whose event ID depends on the download type. ClientCertificate,
        /// ClientKey and ACMEClientCertificate all map to CLIENT_CERTIFICATE_DOWNLOAD_FAILURE,
        /// RootCertificate has its own ID, and any other type, including FirmwareDownload, maps to
        /// FILE_DOWNLOAD_FAILURE.
        /// </summary>
        private async Task SendDownloadFileFailAlertAsync(Uri uri, Protocol protocol, string deviceId, string deviceType, FileDownloadType type = FileDownloadType.Invalid)
        {
            var notificationAlert = new NotificationAlert()
            {
                deviceId = deviceId,
                deviceType = deviceType,
                eventType = protocol == Protocol.WEBSOCKET ? EventType.ERROR : EventType.WARNING,
                description = $"Download failed for url {uri}",
                timestamp = DateTimeOffset.UtcNow,
            };

            switch (type)
            {
                case FileDownloadType.RootCertificate:
                    notificationAlert.eventId = NotificationAlertID.ROOT_CERTIFICATE_DOWNLOAD_FAILURE;
                    break;
                case FileDownloadType.ClientCertificate:
                case FileDownloadType.ClientKey:
                case FileDownloadType.ACMEClientCertificate:
                    notificationAlert.eventId = NotificationAlertID.CLIENT_CERTIFICATE_DOWNLOAD_FAILURE;
                    break;
                default:
                    notificationAlert.eventId = NotificationAlertID.FILE_DOWNLOAD_FAILURE;
                    break;
            }

            // The alert is awaited before the warning is logged.
            await this.channelService.SendAlertAsync(notificationAlert, protocol);
            Logger.Warning("Download failed for url {Uri} for device id {DeviceId}", uri, deviceId);
        }

        /// <summary>
        /// Sends no alert for a client certificate. In DownloadCertificatesAsync the key is
        /// downloaded after it, and the key's success alert, CLIENT_CERTIFICATE_DOWNLOAD_SUCCESS,
        /// reports the pair. An ACME certificate is a single file, so it reports at once.
        /// </summary>
        private async Task SendDownloadFileSuccessAlertAsync(Uri uri, Protocol protocol, string deviceId, string deviceType, FileDownloadType type = FileDownloadType.Invalid)
        {
            if (type == FileDownloadType.ClientCertificate)
            {
                Logger.Information("Download success for url {Uri} - client certificate. Alert not sent. Waiting for Client Key download.", uri);
            }
            else
            {
                var notificationAlert = new NotificationAlert()
                {
                    deviceId = deviceId,
                    deviceType = deviceType,
                    eventType = protocol == Protocol.WEBSOCKET ? EventType.INFO : EventType.INFORMATION,
                    description = $"Download success for url {uri} to Memory",
                    timestamp = DateTimeOffset.UtcNow,
                };

                switch (type)
                {
                    case FileDownloadType.RootCertificate:
                        notificationAlert.eventId = NotificationAlertID.ROOT_CERTIFICATE_DOWNLOAD_SUCCESS;
                        break;
                    case FileDownloadType.ClientKey:
                    case FileDownloadType.ACMEClientCertificate:
                        notificationAlert.eventId = NotificationAlertID.CLIENT_CERTIFICATE_DOWNLOAD_SUCCESS;
                        break;
                    default:
                        notificationAlert.eventId = NotificationAlertID.FILE_DOWNLOAD_SUCCESS;
                        break;
                }

                await this.channelService.SendAlertAsync(notificationAlert, protocol).ConfigureAwait(false);
                Logger.Information("Download success for url {Uri} to Memory", uri);
            }
        }
        private async Task<bool?> DownloadFile(Uri uri, Protocol protocol, string deviceId, string deviceType, FileDownloadType type = FileDownloadType.Invalid, bool partialDownload = false)
        {
            var httpClientHandler = new HttpClientHandler();

            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                httpClientHandler.ServerCertificateCustomValidationCallback = certificateHandler.VerifyCertificate;
            }

            // Both generator checks run on every call, before either result is acted on.
            bool timeoutFailureGeneratorKey = countFailureGenerator.TestIfFailure(downloadTimeoutFailureGeneratorKey);
            bool isDownloadFailure = countFailureGenerator.TestIfFailure(downloadFailFailureGeneratorKey);

            // A simulated timeout wins over a simulated failure and returns null without sending
            // any alert.
            if (timeoutFailureGeneratorKey)
            {
                Logger.Information("Timeout emulation");
                return null;
            }
            
            // A simulated failure sends the same failure alert as a real one, so receivers cannot
            // tell the two apart.
            if (isDownloadFailure)
            {
                Logger.Error("Failed to download {S} for {DeviceId} because Simulating File Download Failure", uri.ToString(), deviceId);
                await SendDownloadFileFailAlertAsync(uri, protocol, deviceId, deviceType, type);
                return false;
            }


            // Reads the static options set by InitDownloadFileOptions.
            var success = await Simulator.DownloadFile(uri, deviceId, downloadFileOptions)
                .ConfigureAwait(false);
            if (success)
            {
                await SendDownloadFileSuccessAlertAsync(uri, protocol, deviceId, deviceType, type);
                Logger.Information("Download success for url {Uri} to Memory", uri);

                // The callback runs only after the success alert has been sent. If it throws, the
                // clearing below is skipped and the exception reaches the caller.
                if (this.downloadCallback != null)
                {
                    await this.downloadCallback.Invoke();
                }

                // Cleared after each success, so a registered callback fires at most once.
                this.downloadCallback = null;

                return true;
            }
            else
            {
                // A real failure also leaves the callback registered for the next successful
                // download.
                await SendDownloadFileFailAlertAsync(uri, protocol, deviceId, deviceType, type);
                return false;
            }
        }
    }
}
