using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.RegularExpressions;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using static Dratavo.Connect.Protocols.Stacks.Base.BaseMessageHandler<Dratavo.Connect.Protocols.Stacks.Rest.Utilities.RestAPI, Dratavo.Connect.Protocols.Stacks.Rest.Utilities.ReqRespDefinition>;

namespace Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection
{
    /// <summary>
    /// Handles TCP device actions within the Protocol Adapter.
    /// Implements message handling, connection management, and TCP payload construction.
    /// </summary>
    public class TcpMessageHandler : BaseLinkedHandler,
        IMessageHandler<InputNG>
    {
        protected static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
        private static readonly ILogWrapper Log =
            GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// JSON property name for device action "ReadResponse" boolean flag.
        /// </summary>
        private const string ReadResponseJsonPropertyName = "ReadResponse";
        private const string FileResourceJsonPropertyName = "File";

        private TcpConnection TcpConnection { get; set; }
        private IConnection<InputNG> TEConnection { get; set; }

        private BaseFirmwareUpdateChecker<ReqRespDefinition> FwUpdateChecker { get; set; }

        /// <summary>
        /// The settings are re-read on each access, so a change in the state object applies to the
        /// next push. Without settings, the defaults are used.
        /// </summary>
        private static FirmwareUpdateSettings FirmwareSettings =>
            RestStateObject.Instance.FirmwareUpdateSettings ?? FirmwareUpdateSettings.Default;

        /// <summary>
        /// Query sent to the device to read its active firmware version. A file pushed from the File Store
        /// is only considered applied once the device reports the expected firmware version.
        /// </summary>
        private const string FirmwareVersionQuery = "{}{\"appl.name\":null}";
        private const string FirmwareVersionJsonPropertyName = "appl.name";

        /// <summary>
        /// JSON property name that wraps the latest device response.
        /// </summary>
        private const string LatestResponseJsonPropertyName = "latest-response";

        /// <summary>
        /// The property name is encoded once and reused by every wrap.
        /// </summary>
        private static readonly JsonEncodedText LatestResponseName =
            JsonEncodedText.Encode(LatestResponseJsonPropertyName);

        private ConcurrentDictionary<string, PendingFilePush> PendingFilePushes { get; } = new();

        /// <summary>
        /// Delegate to handle DeviceActionRequest messages, called by AdapterRequestHandler.
        /// This function handles the HTTP object message inside DeviceActionRequest.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="settingsNg"></param>
        /// <returns></returns>
        protected async Task<InputNG> ProcessDeviceActionAsync(InputNG msg, SettingsNG settingsNg = null)
        {
            var ctx = CreateLogContext(msg);
            Log.Debug($"ProcessDeviceActionAsync: start. {ctx}");

            try
            {
                var validation = ValidateInputMessage(msg, ctx);
                if (validation != null)
                {
                    return validation;
                }

                var requestStateResult = await TryBuildRequestStateAsync(msg, ctx, settingsNg);
                // The result is tested as a boolean. A failure carries the exception whose message
                // becomes the error text.
                if (!requestStateResult)
                {
                    return Error(requestStateResult.Exception.Message, msg.OperationId);
                }

                var requestState = requestStateResult.Value;

                // Technical requests are routed before any message definition lookup, because
                // discovery uses the definition flagged Discover rather than one found by message
                // id.
                if (IsTechnicalRequest(msg))
                {
                    return await ProcessTechnicalRequestAsync(msg, requestState);
                }

                return await ProcessOrdinaryRequestAsync(msg, requestState, ctx);
            }
            catch (Exception ex)
            {
                Log.Error($"Unhandled exception in {nameof(ProcessDeviceActionAsync)}. {ctx}", ex);
                return Error("Unexpected error while processing device action", ex,msg?.OperationId);
            }
            finally
            {
                Log.Debug($"ProcessDeviceActionAsync: end. {ctx}");
            }
        }

        /// <summary>
        /// Process a device action request from the Tenant portal (CXM gateway).
        /// Begins a new request flow and handles the response after request has been completed.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="settings"></param>
        /// <param name="ipEndPoint"></param>
        /// <param name="msgDef"></param>
        /// <param name="readResponse"></param>
        /// <param name="isBase64"></param>
        /// <returns>
        /// MessageService response containing a result for optional operation id. Telling the PortalAdapter that the
        /// request is being processed, the response may contain a result depending on the settings of the
        /// operation id.
        /// </returns>
        private async Task<InputNG> ProcessDeviceActionRequestAndHandleResponseAsync(InputNG msg,
            RestSettings settings, IPEndPoint ipEndPoint, ReqRespDefinition msgDef, bool readResponse,
            bool isBase64 = false)
        {
            var logContext = CreateLogContext(msg, ipEndPoint);
            try
            {
                var payloadString = JsonParserUtilsNG.GetPayload(
                    new List<BaseParserObject>
                    {
                        msg,
                        settings
                    },
                    msgDef.PayloadParams,
                    msgDef.PayloadTemplate,
                    msgDef.PayloadHandlingFlag);

                // Payload building and byte conversion happen on the request path, so template or
                // encoding errors are returned directly as an error instead of as a later alert.
                var requestBuffer = TcpConnection.ConvertPayloadToByteArray(payloadString, isBase64);
                // The device exchange runs in the background. This method only reports that the
                // action started, and the result is sent later as an alert by
                // ExecuteRequestFlowAsync.
                _ = Task.Run(async () => ExecuteRequestFlowAsync(msg, settings, ipEndPoint, msgDef, readResponse, requestBuffer));

                return Success("Action started", msg.OperationId);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when handling device action {msg?.MessageId}. {logContext}", ex);
                return Error("Exception when handling device action", ex, msg?.OperationId);
            }
        }

        /// <summary>
        /// Send a request to the device, wait for a response and send the output back to the TE. This method
        /// can be invoked directly or in a background task.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="settings"></param>
        /// <param name="ipEndPoint"></param>
        /// <param name="msgDef"></param>
        /// <param name="readResponse"></param>
        /// <param name="payload"></param>
        /// <param name="fileTransfer"></param>
        /// <param name="sendResultAlert">When false, the caller reports the operation result itself.</param>
        /// <returns></returns>
        private async Task<bool> ExecuteRequestFlowAsync(InputNG msg,
            RestSettings settings, IPEndPoint ipEndPoint, ReqRespDefinition msgDef, bool readResponse,
            byte[] payload, bool fileTransfer = false, bool sendResultAlert = true)
        {
            var ctx = CreateLogContext(msg , ipEndPoint);
            // Without a long running response definition there is nothing to report against, so
            // nothing is sent, not even a failure alert.
            var longRunningResponse = msgDef?.Response?.LongRunningResponse;
            if (longRunningResponse == null)
            {
                Log.Error($"Message definition is missing LongRunningResponse, not executing the request. {ctx}");
                return false;
            }

            var sw = Stopwatch.StartNew();
            try
            {
                Log.Debug($"Executing TCP request. Read={readResponse}, PayloadBytes={payload?.Length ?? 0}, " +
                          $"FileTransfer={fileTransfer}. {ctx}");

                // The transport timeout comes from the transaction expiry, so a device that never
                // answers is abandoned before the platform's transaction lapses. The source is
                // disposed when the method exits.
                using var transportCts = new CancellationTokenSource(
                    RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime));

                var response = await TcpConnection.ExecuteRequestAsync(
                    ipEndPoint,
                    settings,
                    payload,
                    readResponse,
                    transportCts.Token,
                    onConnectedCallback: null,
                    options: new TcpRequestOptions { IsFileTransfer = fileTransfer });

                sw.Stop();
                Log.Debug($"TCP request completed. ElapsedMs={sw.ElapsedMilliseconds}, " +
                          $"IsError={response?.IsError}, TransportTimeout={response?.IsTransportTimeout}, " +
                          $"ServerError={response?.IsServerError}, " +
                          $"ResultLen={(response?.Result != null ? Encoding.UTF8.GetByteCount(response.Result) : 0)}. {ctx}");

                // Diagnostic: surface what the device answered with, so Debug logging can distinguish a
                // device that never spoke from one that replied but is still mid-transfer. Truncated because
                // a device may legitimately return a large document.
                var deviceReplied = response?.IsError == false && !string.IsNullOrEmpty(response.Result);
                if (deviceReplied)
                {
                    Log.Info($"TCP device reply: {DescribeReply(response.Result)}. {ctx}");
                }

                // Any definition with a processing flag other than None gets its raw reply wrapped
                // as a JSON string before parsing, so the parser always receives an object with a
                // single "latest-response" property. A null result stays null, and an
                // "Unauthorized" reply stays raw for the unauthorized check.
                if(msgDef.RequestProcessing != RequestProcessingFlag.Regular && response.Result != "Unauthorized")
                    response.Result = WrapLatestResponse(response.Result);

                var resultInput = await HandleDeviceActionResponseAsync(response, msg, settings, msgDef, readResponse);
                // Success means the built alert carries the definition's SuccessId. Every failure
                // branch in HandleDeviceActionResponseAsync sets FailureId, and a null result
                // counts as failure.
                var success = resultInput?.OperationResult == longRunningResponse.SuccessId;

                // The File Store push path passes false here and reports the outcome itself,
                // either on failure or after the version poll. Sending an alert here as well would
                // report the same operation twice.
                if (!sendResultAlert)
                {
                    Log.Debug($"Result alert suppressed; caller owns completion. Success={success}, " +
                              $"DeviceReplied={deviceReplied}. {ctx}");
                    return success;
                }

                Log.Debug($"Sending alert to TEConnection. Success={success}. {ctx}");

                TEConnection?.Send(resultInput, this);
                return success;
            }
            catch (Exception ex)
            {
                sw.Stop();
                Log.Error($"ExecuteRequestFlowAsync failed. ElapsedMs={sw.ElapsedMilliseconds}. {ctx}", ex);

                // The same suppression applies on the exception path, so the caller's
                // FailPendingPush is the only failure report.
                if (sendResultAlert)
                {
                    var errorResultInput = ResultOperationIdAlert(
                        longRunningResponse,
                        success: false,
                        "Unexpected error while executing request",
                        msg);
                    TEConnection?.Send(errorResultInput, this);
                }
                return false;
            }
        }

        /// <summary>
        /// Resolves the firmware version a file is expected to produce by extracting a <c>Vnn.nn</c>
        /// build token, which the device reports exactly and firmware polling compares against.
        /// Prefers the token in the file's recorded version, then the one in the file's name,
        /// falling back to the file's own recorded version.
        /// </summary>
        private static string ResolveTargetFirmwareVersion(string fileVersion, string fileName)
        {
            // The order matters: a token inside the recorded version wins over one in the file
            // name. Only when neither holds a token is the raw recorded version used, trimmed. If
            // both are blank, the result is null and the push then completes on transfer alone,
            // with no version check.
            var fromVersion = ExtractLinkOsVersionToken(fileVersion);
            if (fromVersion != null)
            {
                return fromVersion;
            }

            var fromFileName = ExtractLinkOsVersionToken(fileName);
            if (fromFileName != null)
            {
                return fromFileName;
            }

            // No embedded version found. Fall back to the file's own recorded version as the
            // best available value.
            if (!string.IsNullOrWhiteSpace(fileVersion))
            {
                return fileVersion.Trim();
            }

            return null;
        }
        
        /// <summary>
        /// Wrap a response string into a canonical <c>{"latest-response": "&lt;content&gt;"}</c> object, 
        /// so the downstream parser's request-processing expectations are met.
        /// </summary>
        private static string WrapLatestResponse(string payload)
        {
            if (payload == null)
            {
                Log.Debug("WrapLatestResponse: payload is null.");
                return null;
            }

            // Utf8JsonWriter escapes the payload as a JSON string value, so quotes, backslashes
            // and control bytes in the device reply cannot break the object. For example the reply
            // abc becomes {"latest-response":"abc"}, and a reply containing "x" has its quotes
            // escaped to \".
            var bufferWriter = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(bufferWriter))
            {
                writer.WriteStartObject();
                writer.WriteString(LatestResponseName, payload);
                writer.WriteEndObject();
                writer.Flush();
            }

            // Only the bytes written so far are decoded. The writer is disposed, and so flushed,
            // before this point.
            return Encoding.UTF8.GetString(bufferWriter.WrittenSpan);
        }
        /// <summary>
        /// Normalises a device reply for a log line: shortens a very large document and escapes control
        /// characters (so a raw embedded binary byte appears as visible "\x01"), so the diagnostic line
        /// can be grepped and read.
        /// </summary>
        private static string DescribeReply(string reply)
        {
            // Replies longer than 400 characters are cut to 400 and get "..." appended. A
            // 1000-character reply therefore yields 403 characters before escaping. Each control
            // character then grows to four visible characters; character 1, for example, becomes
            // "\x01".
            var shortened = reply.Length > 400 ? reply.Substring(0, 400) + "..." : reply;
            var escaped = new StringBuilder(shortened.Length);
            foreach (var c in shortened)
            {
                escaped.Append(char.IsControl(c) ? $"\\x{(int)c:X2}" : c.ToString());
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Recorded against an in-flight file push once the file has been transferred and the adapter is
        /// waiting for the device to report a specific firmware version. See the comment on
        /// <see cref="FirmwareVersionQuery"/> for why completion is gated on that report rather than on the
        /// transfer itself.
        /// </summary>
        private sealed class PendingFilePush
        {
            public InputNG Message { get; init; }
            public ReqRespDefinition MessageDefinition { get; init; }
            public string TargetVersion { get; init; }
        }

        /// <summary>
        /// Extracts the matching <c>Vnn.nn</c> build version from an arbitrary string such as a device's
        /// reported version <i>or</i> a source file name/URL, so the two can be compared on the identical
        /// version.
        /// </summary>
        private static string ExtractLinkOsVersionToken(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var match = LinkOsVersionPattern.Match(value);
            return match.Success ? match.Value : null;
        }

        /// <summary>
        /// Matches the first "V" followed by digits and at least one ".digits" group, plus an
        /// optional trailing letter, in any letter case. For example "fw_V68.20.21Z.zip" yields
        /// "V68.20.21Z" and "v1.2" yields "v1.2". "V68" alone does not match because it has no dot.
        /// </summary>
        private static readonly Regex LinkOsVersionPattern = new(
            @"V\d+(?:\.\d+)+[A-Za-z]?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled,
            RegexMatchTimeout.Default);

        /// <summary>
        /// Delegate to handle DownloadFirmwareFileFromFilestoreAndPushToDevice request from Polaris OS via
        /// PolarisAdapter to PA.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="settings"></param>
        /// <param name="ipEndPoint"></param>
        /// <param name="msgDef"></param>
        /// <returns>
        /// MessageService response containing a result of operation who sent
        /// DownloadFirmwareFileFromFilestoreAndPushToDevice message.
        /// </returns>
        private async Task<InputNG> ProcessDeviceActionPushFileFromFileStoreAsync(InputNG msg, RestSettings settings,
            IPEndPoint ipEndPoint, ReqRespDefinition msgDef)
        {
            var ctx = CreateLogContext(msg , ipEndPoint);
            try
            {
                if (RestStateObject.Instance.FileStoreModule is null)
                {
                    Log.Error($"File Store module is not available. {ctx}");
                    return Error("File Store is not available", msg?.OperationId);
                }

                // The file descriptor is read from the "File" property of the request resource. A
                // missing property, missing resource or null message all lead to the "url is
                // missing" error.
                var fileResource = msg?.Resource?[FileResourceJsonPropertyName]?.Deserialize<FileStoreType>();
                if (string.IsNullOrWhiteSpace(fileResource?.Url))
                {
                    Log.Error($"File Store url is missing. {ctx}");
                    return Error("File url is missing", msg?.OperationId);
                }

                if (string.IsNullOrWhiteSpace(fileResource.Sha256Hash))
                {
                    Log.Error($"File Store SHA-256 hash is missing. {ctx}");
                    return Error("File hash is missing", msg?.OperationId);
                }

                // The check uses the size recorded in the file metadata, before any download
                // happens, so an oversized file is refused without being fetched.
                var maxPushFileSizeBytes = FirmwareSettings.TcpMaxPushFileSizeBytes;
                if (fileResource.Size > maxPushFileSizeBytes)
                {
                    Log.Error($"File size {fileResource.Size} bytes exceeds the limit of {maxPushFileSizeBytes} bytes. {ctx}");
                    return Error($"File is too large to send: {fileResource.Size} bytes exceeds the limit of " +
                                 $"{maxPushFileSizeBytes} bytes", msg?.OperationId);
                }

                if (FwUpdateChecker == null)
                {
                    Log.Error($"Firmware update checker is not running. {ctx}");
                    return Error("Protocol adapter is not ready to push files", msg?.OperationId);
                }

                // A push is refused if the checker already tracks the device, or if adding it
                // fails. Once it is added, every exit from the background flow has to release it,
                // either through CompletePendingPush or through the completion callback, or later
                // pushes to this device stay blocked.
                if (FwUpdateChecker.UpdateIsPending(msg.DeviceId) ||
                    !FwUpdateChecker.TryAddDeviceToPendingUpdate(msg.DeviceId,
                        msg.DeviceType,
                        msg.ApiId,
                        msgDef,
                        settings))
                {
                    Log.Error($"Another file push is already in progress for the device. {ctx}");
                    return Error("Another file push is already in progress on this device", msg?.OperationId);
                }

                // The target is resolved on the request path, before the background flow starts,
                // so the flow receives a fixed value even if the message's resource changes later.
                var targetVersion =
                    ResolveTargetFirmwareVersion(fileResource.Version, fileResource.Name);

                // The request returns "started" at once. The final outcome reaches the platform
                // later as a long running operation alert from the background flow or from the
                // completion callback.
                _ = Task.Run(async () =>
                    await ExecuteFileStorePushFlowAsync(msg, settings, ipEndPoint, msgDef, fileResource.Url,
                        fileResource.Sha256Hash, targetVersion));

                return Success("Send File From File Store started", msg.OperationId);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when handling device action {msg?.MessageId}. {ctx}", ex);
                return Error("Exception when handling device action", ex, msg?.OperationId);
            }
        }

        /// <summary>
        /// Retrieves the file from the File Store, verifies its integrity and pushes it to the device, then
        /// starts the firmware update poller so the operation result is reported from the device reporting
        /// the expected firmware version. If the file cannot be obtained or pushed, the long running
        /// operation is reported as failed.
        /// </summary>
        private async Task ExecuteFileStorePushFlowAsync(InputNG msg, RestSettings settings,
            IPEndPoint ipEndPoint, ReqRespDefinition msgDef, string fileUrl, string fileHash, string targetVersion)
        {
            var ctx = CreateLogContext(msg, ipEndPoint);
            try
            {
                var fileContent = await RetrieveVerifiedFileStoreContentAsync(msg, fileUrl, fileHash, ctx);
                if (fileContent == null)
                {
                    // Failure paths go through CompletePendingPush so that the checker entry added
                    // at admission is released along with the alert.
                    FailPendingPush(msg, msgDef, "Failed to retrieve the file from the File Store");
                    return;
                }

                var sent = await ExecuteRequestFlowAsync(
                    msg,
                    settings,
                    ipEndPoint,
                    msgDef,
                    readResponse: true,
                    payload: fileContent,
                    fileTransfer: true,
                    sendResultAlert: false);

                if (!sent)
                {
                    FailPendingPush(msg, msgDef, "Failed to send the file to the device");
                    return;
                }

                // The file transferred successfully. Whether the device then reports the expected
                // version is reported by the version-poll callback
                if (targetVersion == null)
                {
                    // Without a version to compare, a successful transfer is the whole result, and
                    // the device is released immediately.
                    Log.Info($"No target firmware version to verify, so the push is complete. {ctx}");
                    CompletePendingPush(msg, msgDef, success: true, "File sent to the device successfully");
                    return;
                }

                // The entry is recorded before polling starts, so every poll callback and the
                // completion callback can find it by device id. The key is the device id, so there
                // is at most one pending push per device; the checker admission check before the
                // transfer is what keeps two pushes from overwriting each other here.
                PendingFilePushes[msg.DeviceId] = new PendingFilePush
                {
                    Message = msg,
                    MessageDefinition = msgDef,
                    TargetVersion = targetVersion
                };

                // The deadline handed to the checker is now plus TcpUpdateDelayCheckSeconds. With
                // 120, for example, it is two minutes after the transfer finished.
                var deadline = DateTimeOffset.UtcNow +
                               TimeSpan.FromSeconds(FirmwareSettings.TcpUpdateDelayCheckSeconds);

                Log.Info($"File transferred. Waiting {FirmwareSettings.TcpUpdateDelayCheckSeconds}s before polling for " +
                            $"firmware version {targetVersion}. {ctx}");
                Log.Debug($"Firmware version polling schedule: up to {FirmwareSettings.TcpUpdateCheckMaxAttempts} attempts " +
                          $"starting at {FirmwareSettings.TcpUpdateCheckIntervalSeconds}s and backing off by " +
                          $"{FirmwareSettings.TcpUpdateCheckBackoffFactor}x, for up to " +
                          $"{FirmwareSettings.TcpUpdateCheckTimeoutSeconds}s. {ctx}");
                // The checker calls CheckFirmwareVersionAsync on each attempt and
                // OnFwUpdateCompleted once it concludes. Those calls, not this method, report the
                // original operation.
                FwUpdateChecker?.StartPollingDeviceFwVersion(
                    msg.DeviceId,
                    targetVersion,
                    currentVersion: null,
                    deadline,
                    FirmwareSettings.TcpUpdateCheckBackoffFactor,
                    FirmwareSettings.TcpUpdateCheckIntervalSeconds);
            }
            catch (Exception ex)
            {
                Log.Error($"ExecuteFileStorePushFlowAsync failed. {ctx}", ex);
                FailPendingPush(msg, msgDef, "Unexpected error while pushing the file from the File Store");
            }
        }

        /// <summary>
        /// Sends a query to the device, which reports exactly the active firmware version. 
        /// The request will either return the value from the device, or null if the device cannot
        /// be reached, the reply carries no version or the request fails.
        /// </summary>
        private async Task<string> ReadFirmwareVersionAsync(RestSettings settings, IPEndPoint ipEndPoint, string ctx)
        {
            try
            {
                var payload = TcpConnection.ConvertPayloadToByteArray(FirmwareVersionQuery, false);
                var response = await TcpConnection.ExecuteRequestAsync(
                    ipEndPoint,
                    settings,
                    payload,
                    readResponse: true,
                    ct: CancellationToken.None);

                // Failures are debug, not warn: FwUpdateChecker retries until its deadline, and a device
                // that is mid-transfer or mid-restart is an expected state, not an operator problem.
                if (response == null || response.IsError || string.IsNullOrWhiteSpace(response.Result))
                {
                    Log.Debug($"ReadFirmwareVersionAsync: no usable response from the device. {ctx}");
                    return null;
                }

                var firmwareVersion = ExtractFirmwareVersion(response.Result);
                if (string.IsNullOrWhiteSpace(firmwareVersion))
                {
                    Log.Debug($"ReadFirmwareVersionAsync: '{FirmwareVersionJsonPropertyName}' missing from the reply. {ctx}");
                    return null;
                }

                return firmwareVersion.Trim();
            }
            catch (Exception ex)
            {
                Log.Debug($"ReadFirmwareVersionAsync: failed to read the firmware version. {ctx}. {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Pulls the <c>appl.name</c> value out of the device's query response. Returns null when the
        /// response is not JSON or the property is absent.
        /// </summary>
        private static string ExtractFirmwareVersion(string response)
        {
            try
            {
                // A reply that parses to something other than an object, such as an array, yields
                // null. A property value that is not a JSON string makes the cast throw; the
                // caller's catch then turns that into null.
                var root = JsonNode.Parse(response) as JsonObject;
                return root != null && root.TryGetPropertyValue(FirmwareVersionJsonPropertyName, out var node)
                    ? (string)node
                    : null;
            }
            catch (JsonException)
            {
                // A device may reply with ordinary text rather than JSON. That is not an error here, it
                // simply means we cannot yet read a firmware version from this response.
                return null;
            }
        }

        /// <summary>
        /// Fired by the shared <see cref="FwUpdateChecker"/> on each poll. Returns the version reported by
        /// the device when it matches the pending push's target version, or when no push is pending;
        /// otherwise null.
        /// </summary>
        private async Task<string> CheckFirmwareVersionAsync(string apiId, ReqRespDefinition msgDef,
            SettingsNG settings, string deviceId)
        {
            var ctx = $"ApiId={apiId}, DeviceId={deviceId}";

            if (settings is not RestSettings restSettings)
            {
                Log.Error($"CheckFirmwareVersionAsync: unexpected settings type. {ctx}");
                return null;
            }

            var (resolved, ipEndPoint, _) =
                await NetworkHelper.ResolveToIpEndpointAsync(restSettings.ApiIpAddress);
            if (!resolved)
            {
                Log.Debug($"CheckFirmwareVersionAsync: cannot resolve {restSettings.ApiIpAddress}. {ctx}");
                return null;
            }

            var firmwareVersion = await ReadFirmwareVersionAsync(restSettings, ipEndPoint, ctx);
            if (string.IsNullOrWhiteSpace(firmwareVersion))
            {
                return null;
            }

            // When no push is waiting, any non-blank reported version is returned unchanged, so
            // the checker treats the poll as answered.
            if (!PendingFilePushes.TryGetValue(deviceId, out var pendingPush))
            {
                // The device answered, but no file push is waiting on an update. Nothing to confirm.
                return firmwareVersion;
            }

            // The comparison ignores case, matching the case-insensitive token pattern; "v68.20"
            // and "V68.20" count as equal. Any other version returns null, so the checker keeps
            // polling until the deadline.
            if (string.Equals(pendingPush.TargetVersion, firmwareVersion, StringComparison.OrdinalIgnoreCase))
            {
                Log.Info($"Device is now on the expected firmware version {firmwareVersion}. {ctx}");
                return firmwareVersion;
            }

            Log.Debug($"Device reports firmware version {firmwareVersion}, still waiting for " +
                      $"{pendingPush.TargetVersion}. {ctx}");
            return null;
        }

        /// <summary>
        /// Fired by the shared <see cref="FwUpdateChecker"/> once polling for a pending file push has
        /// concluded. Reports the outcome back to the platform against the <em>original</em> push
        /// operation, which was left unreported while waiting for the device to finish updating.
        /// </summary>
        private void OnFwUpdateCompleted(
            BaseFirmwareUpdateChecker<ReqRespDefinition>.PendingFirmwareUpdateInfo info, bool success,
            bool isTimeout, string actualFw = null)
        {
            // TryRemove makes the report happen at most once per recorded push. If
            // CompletePendingPush or Close already removed the entry, nothing is sent.
            if (info?.DeviceId == null || !PendingFilePushes.TryRemove(info.DeviceId, out var pendingPush))
            {
                // Should not happen: the checker is only started by the file push path, which records a
                // PendingFilePush first.
                Log.Error($"Firmware version check completed for device {info?.DeviceId} but no pending file " +
                          $"push was found, so its result cannot be reported. Success={success}, Timeout={isTimeout}, " +
                          $"Version={actualFw}.");
                return;
            }

            string resultText;
            if (success)
            {
                resultText = $"File applied successfully. Device firmware version is now {actualFw}.";
                Log.Info($"{resultText} DeviceId={info.DeviceId}, OpId={pendingPush.Message?.OperationId}");
            }
            else if (isTimeout)
            {
                // The minutes shown come from TcpUpdateCheckTimeoutSeconds and are rounded with no
                // decimals. For example, 900 seconds is reported as "15" minutes and 630 seconds
                // as "10".
                var deadline = TimeSpan.FromSeconds(FirmwareSettings.TcpUpdateCheckTimeoutSeconds);
                resultText = $"File was sent to the device but it did not report firmware version {pendingPush.TargetVersion} " +
                                   $"within {deadline.TotalMinutes:F0} minutes.";
                Log.Warn($"{resultText} DeviceId={info.DeviceId}, OpId={pendingPush.Message?.OperationId}");
            }
            else
            {
                resultText = $"File was sent to the device but it is running firmware version {actualFw}.";
                Log.Warn($"{resultText} DeviceId={info.DeviceId}, OpId={pendingPush.Message?.OperationId}");
            }

            // The alert is built from the original push message and definition kept in the entry,
            // so it carries the push's operation id, device and API identifiers.
            var resultAlert = ResultOperationIdAlert(
                pendingPush.MessageDefinition?.Response?.LongRunningResponse,
                success,
                resultText,
                pendingPush.Message);
            TEConnection?.Send(resultAlert, this);
        }

        /// <summary>
        /// Reports back to the platform that the push finished, and releases the device for further updates.
        /// <param name="success">True if the push succeeded.</param>
        /// </summary>
        private void CompletePendingPush(InputNG msg, ReqRespDefinition msgDef, bool success, string message)
        {
            if (msg?.DeviceId != null)
            {
                // Both the checker's pending entry and the local push entry are cleared, so the
                // device can accept another push straight away.
                FwUpdateChecker?.RemoveDeviceFromPendingUpdate(msg.DeviceId);
                PendingFilePushes.TryRemove(msg.DeviceId, out _);
            }

            if (!success)
            {
                Log.Error($"{message}. MsgId={msg?.MessageId}, OpId={msg?.OperationId}");
            }

            var resultAlert = ResultOperationIdAlert(
                msgDef?.Response?.LongRunningResponse,
                success,
                message,
                msg);
            TEConnection?.Send(resultAlert, this);
        }

        private void FailPendingPush(InputNG msg, ReqRespDefinition msgDef, string message)
        {
            CompletePendingPush(msg, msgDef, success: false, message);
        }

        /// <summary>
        /// Retrieves a file from the platform's File Store and verifies it against the SHA-256 hash the
        /// platform recorded when the file was added.
        /// </summary>
        private async Task<byte[]> RetrieveVerifiedFileStoreContentAsync(InputNG msg, string fileUrl,
            string fileHash, string ctx)
        {
            var transportTimeout = RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);
            // The File Store call needs whole seconds, with a minimum of 1. A transport timeout of
            // 0.4 s becomes 1, and 90.7 s becomes 90, because the cast truncates.
            var timeoutSeconds= Math.Max(1, (int)transportTimeout.TotalSeconds);

            // The stream is disposed when the method exits. Its content has been copied to an
            // array by then.
            await using var fileStream = await RestStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, fileHash, timeoutSeconds);
            if (fileStream == null)
            {
                Log.Error($"Failed to get {fileUrl} from the File Store. {ctx}");
                return null;
            }

            var fileContent = await fileStream.ToArraySafeAsync();
            // An empty download is rejected before hashing, so a zero-byte file is never sent even
            // if its hash were to match.
            if (fileContent.Length == 0)
            {
                Log.Error($"File retrieved from {fileUrl} is empty. {ctx}");
                return null;
            }

            // Hex digests are compared ignoring case, so an upper-case recorded hash still matches
            // a lower-case computed one. On a mismatch the whole buffer is discarded and nothing
            // reaches the device.
            if (!HashHelper.ComputeSha256Hash(fileContent).Equals(fileHash, StringComparison.OrdinalIgnoreCase))
            {
                Log.Error($"Discarding file from {fileUrl}: SHA-256 mismatch against expected hash {fileHash} " +
                          $"({fileContent.Length} bytes retrieved). The file is incomplete or corrupt. {ctx}");
                return null;
            }

            Log.Info($"Retrieved and verified {fileContent.Length} bytes from the File Store at {fileUrl}. {ctx}");
            return fileContent;
        }

        /// <summary>
        /// Handle DiscoverDevices request, use protocol's DiscoverDevices message definition to send and parse the response.
        /// The protocol will always contain a definition with a message ID that is all uppercase (case insensitive) version
        /// of the requested (this is how MessageService is). E.g if request is "discoverDevices", the protocol
        /// contains a message definition "DISCOVERDEVICES", or "discoverDevices" with matching message ID attribute, "DISCOVERDEVICES".
        /// </summary>
        /// <param name="msg">MessageService request from services.</param>
        /// <param name="apidefinitions">API definitions of thr protocol</param>
        /// <param name="settings">Settings for the protocol</param>
        /// <param name="ipEndPoint">IP end pint of the device that will be contacted</param>
        /// <param name="sendNewDeviceMessages"> When true, new discovered devices will be sent to TE via connection to
        /// TE portal, when false, new devices will be returned as result async.</param>
        /// <returns>MessageService response indicating whether discovery succeeded</returns>
        private async Task<InputNG> DiscoverTcpDevicesAsync(InputNG msg, RestAPI apidefinitions, RestSettings settings,
            IPEndPoint ipEndPoint, bool sendNewDeviceMessages)
        {
            var ctx = CreateLogContext(msg , ipEndPoint);
            Log.Debug($"DiscoverTcpDevicesAsync: start. {ctx}");

            try
            {
                var discoverDef = apidefinitions.GetMessageDef(RequestProcessingFlag.DiscoverDevices);
                if (discoverDef is null)
                {
                    Log.Error($"Couldn't find discover message definition for {apidefinitions.Id}. {ctx}");
                    return Error("Couldn't find discover message definition for " + apidefinitions.Id,
                        msg?.OperationId);
                }

                var parserInputs= new List<BaseParserObject> { msg, settings };
                
                byte[] requestBuffer =
                    TcpConnection.ConvertPayloadToByteArray(
                        JsonParserUtilsNG.GetPayload(parserInputs, discoverDef.PayloadParams, discoverDef.PayloadTemplate,
                            discoverDef.PayloadHandlingFlag), false);

                using var transportCts = new CancellationTokenSource(RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime));

                var response = await TcpConnection.ExecuteRequestAsync(
                    ipEndPoint,
                    settings,
                    requestBuffer,
                    readResponse: true,
                    ct: transportCts.Token);

                // Any error, server error or timeout flag fails discovery before parsing, so a
                // partial reply is never turned into devices.
                if (response.IsError || response.IsServerError || response.IsTransportTimeout)
                {
                    Log.Error($"Discovery request failed. IsError={response.IsError}, ServerError={response.IsServerError}, " +
                              $"Timeout={response.IsTransportTimeout}. {ctx}");
                    return Error($"Could not discover the device {ipEndPoint}", msg?.OperationId);
                }

                // Response was success, parse the incoming message using DISCOVERDEVICES definition.
                if (!RestDataParser.Parse(response.Result, discoverDef, parserInputs, out var devices).IsError
                    && devices != null)
                {
                    if (sendNewDeviceMessages)
                    {
                        var resultInput =
                            RestMessageHandler.BuildNewDevicesMessage(msg.ApiId, msg.ApiInstanceId, devices);
                        Log.Debug($"Sending NewDevices message. Count={devices.Count}. {ctx}");

                        TEConnection.Send(resultInput, this);
                    }
                    else
                    {
                        foreach (var device in devices)
                        {
                            // Values the device reported are kept. Only missing ones are filled
                            // from the request and the settings.
                            device.ApiId ??= msg.ApiId;
                            device.ApiInstanceAddress ??= settings.ApiIpAddress;
                            RestStateObject.Instance.NewDeviceNotifier.Add(device);
                        }
                    }
                    
                    return Success("Successfully Discovered Devices", msg.OperationId);
                }

                Log.Info($"Discovery completed: no devices found. {ctx}");
                return Error("No devices found for the API", msg?.OperationId);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when handling device action {msg?.MessageId}. {ctx}", ex);
                return Error("Exception when handling device action", ex, msg?.OperationId);
            }
        }

        /// <summary>
        /// Check the result message and alert waiting portal users on both long running and Watch requests.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="msg"></param>
        /// <param name="settings"></param>
        /// <param name="messageDefinition"></param>
        /// <param name="readResponse"></param>
        /// <returns>A message output depending on the success of action and message definitions OperationResults</returns>
        private async Task<InputNG> HandleDeviceActionResponseAsync(
            RestMessageHandler.TResult response, InputNG msg, RestSettings settings,
            ReqRespDefinition messageDefinition, bool readResponse)
        {
            var logContext = CreateLogContext(msg);
            Log.Debug($"HandleDeviceActionResponseAsync: start. Read={readResponse}, IsError={response?.IsError}, " +
                      $"Timeout={response?.IsTransportTimeout}, ServerError={response?.IsServerError}. {logContext}");

            try
            {
                // Long running request. OperationId and MessageDefinition required to send final result to portal.
                if (messageDefinition?.Response?.LongRunningResponse == null)
                {
                    Log.Error($"Message definition missing LongRunningResponse. {logContext}");
                    return Error("Message definition missing LongRunningResponse.", msg.OperationId, false);
                }

                var connectionStatusEventStatus = ConnectionStatusEvent.None;

                //Resposne is expected
                if (readResponse)
                {
                    // Check if there was no data received from the device.
                    if (string.IsNullOrEmpty(response?.Result))
                    {
                        Log.Info($"No response from the API. {logContext}");
                        return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse, success: false,
                            "No response from the API", msg, connectionStatusEventStatus);
                    }
                }

                // Check if device reply is Unauthorized
                if (response.Result == "Unauthorized")
                {
                    connectionStatusEventStatus = ConnectionStatusEvent.DisconnectedInternal;
                    Log.Info($"Unauthorized. {logContext}");
                        
                    return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse, success: false,
                        "Unauthorized", msg, connectionStatusEventStatus);
                }

                // Check if there was an error in the REST request
                if (response.IsError)
                {
                    // API server issues
                    if (response.IsServerError)
                    {
                        connectionStatusEventStatus = ConnectionStatusEvent.DisconnectedInternal;
                        Log.Info($"API Server Error. {logContext}");

                        return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse, success: false,
                            "API Server Error", msg, connectionStatusEventStatus);
                    }

                    // Timeout. MS portal not contactable
                    if (response.IsTransportTimeout)
                    {
                        connectionStatusEventStatus = ConnectionStatusEvent.DisconnectedExternal;
                        Log.Info($"Action timeout. {logContext}");

                        return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse, success: false,
                            "Action timeout", msg, connectionStatusEventStatus);
                    }

                    Log.Info($"Action failed. {logContext}");
                    return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse, success: false,
                        "Action failed", msg, connectionStatusEventStatus);
                }

                // Parse the result
                var resultInput = new InputNG(messageDefinition.SuccessResponseMessageId);
                var parserInputs = new List<BaseParserObject> { settings, resultInput };
                var parseResult = RestDataParser.Parse(response.Result, messageDefinition, parserInputs, out _);
                if (!parseResult.IsError)
                {
                    connectionStatusEventStatus = ConnectionStatusEvent.DeviceActionSuccess;
                    Log.Info($"Action executed successfully. {logContext}");
                   
                    // A successful parse still fails the operation if the definition's processing
                    // flag is not in this list.
                    switch (messageDefinition.RequestProcessing)
                    {
                        case RequestProcessingFlag.Regular:
                        case RequestProcessingFlag.DiscoverDevices:
                        case RequestProcessingFlag.DownloadFirmwareFileFromFilestoreAndPushToDevice:
                        case RequestProcessingFlag.PushFileDirectConnection:
                        case RequestProcessingFlag.PushCommandDirectConnection:
                        case RequestProcessingFlag.GetValueDirectConnection:
                            return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse,
                                success: true, "Action executed successfully", msg, connectionStatusEventStatus,
                                parseResult.Result);
                        default:
                            // Unsupported device action
                            Log.Error($"Unsupported device action. {logContext}");
                            return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse,
                                success: false, "Unsupported device action", msg, connectionStatusEventStatus,
                                parseResult.Result);
                    }
                }

                // Error when parsing the result
                if (response.IsServerError)
                    connectionStatusEventStatus = ConnectionStatusEvent.DisconnectedInternal;
                else if (response.IsTransportTimeout)
                    connectionStatusEventStatus = ConnectionStatusEvent.DisconnectedExternal;

                Log.Info($"Error: {parseResult.ErrorMsg}. {logContext}");

                return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse, success: false,
                    parseResult.ErrorMsg, msg, connectionStatusEventStatus, parseResult.Result);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception occured while handling TCP device action response", ex);
                return ResultOperationIdAlert(messageDefinition?.Response?.LongRunningResponse, success: false,
                    ex.Message, msg);
            }
        }

        #region IMessageHandler implementation

        /// <summary>
        /// Handles incoming messages from MessageService.
        /// Processes TCP-specific input messages and sends responses back.
        /// </summary>
        /// <param name="data">The incoming MessageService message to process.</param>
        /// <param name="sender">The message listener that sent the message.</param>
        /// <returns>True if message was successfully processed, false otherwise.</returns>
        public async Task<bool> HandleMessageAsync(InputNG data, IListenerManager sender)
        {
            var inputMessage = await ProcessDeviceActionAsync(data);

            // A result is built even when the platform connection is missing, but it is dropped
            // and false is returned.
            if (inputMessage is not null && TEConnection is not null)
            {
                TEConnection.Send(inputMessage, this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Initializes the TCP message handler.
        /// Currently no initialization logic is required for TCP connections.
        /// </summary>
        public void Init()
        {
            Log.Debug("TcpMessageHandler.Init");
        }

        /// <summary>
        /// Starts the TCP message handler and its firmware update checker.
        /// Called after successful protocol initialization.
        /// </summary>
        public void Start()
        {
            Log.Debug("TcpMessageHandler.Start");

            var settings = RestStateObject.Instance.FirmwareUpdateSettings ?? FirmwareUpdateSettings.Default;

            // A restart disposes any previous checker, so polling never runs twice. The handlers
            // are attached before Start so that no early poll misses them.
            FwUpdateChecker?.Dispose();
            FwUpdateChecker = new BaseFirmwareUpdateChecker<ReqRespDefinition>();
            FwUpdateChecker.OnGetFwVersionStringAsync += CheckFirmwareVersionAsync;
            FwUpdateChecker.OnFwUpdateCompleted += OnFwUpdateCompleted;
            FwUpdateChecker.Start(settings.TcpUpdateCheckIntervalSeconds, settings.TcpUpdateCheckTimeoutSeconds);
        }

        /// <summary>
        /// Closes the message handler and cleans up resources.
        /// Called during protocol shutdown.
        /// </summary>
        public void Close()
        {
            Log.Debug($"TcpMessageHandler.Close: closing TcpConnection.");
            TcpConnection?.Close();
            TcpConnection = null;

            FwUpdateChecker?.Dispose();
            FwUpdateChecker = null;
            // Pushes still waiting on a version are cleared without reporting their outcome.
            PendingFilePushes.Clear();
        }

        /// <summary>
        /// Adds a connection to the message handler.
        /// Supports both MessageService connections and TCP connections.
        /// </summary>
        /// <param name="connection">The connection instance to add.</param>
        /// <param name="type">The type of connection being added (MessageService or Tcp).</param>
        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.Tcp)
        {
            Log.Debug($"AddConnection: type={type}.");
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    // The cast throws if the connection is not of the expected type for this
                    // connection kind.
                    TEConnection = (IConnection<InputNG>)connection;
                    Log.Debug("AddConnection: TEConnection set.");
                    break;
                case ConnectionType.Tcp:
                    TcpConnection = (TcpConnection)connection;
                    Log.Debug($"AddConnection: TcpConnection set.");
                    break;
                default:
                    Log.Error($"Invalid connection type {type} for {nameof(TcpMessageHandler)}");
                    break;
            }
        }
      
        /// <summary>
        /// Gets a connection from the message handler by type.
        /// </summary>
        /// <param name="type">The type of connection to retrieve.</param>
        /// <returns>The connection instance, or null if not found.</returns>
        public IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    return TEConnection;
                case ConnectionType.Tcp:
                    return TcpConnection;
                default:
                    Log.Error($"Invalid connection type {type} for {nameof(TcpMessageHandler)}");
                    return null;
            }
        }

        /// <summary>
        /// Removes a connection from the message handler by type.
        /// </summary>
        /// <param name="type">The type of connection to remove.</param>
        public void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    TEConnection = null;
                    Log.Debug("RemoveConnection: TEConnection cleared.");
                    break;
                case ConnectionType.Tcp:
                    TcpConnection = null;
                    Log.Debug("RemoveConnection: TcpConnection cleared.");
                    break;
                default:
                    Log.Error($"Invalid connection type {type} for {nameof(TcpMessageHandler)}");
                    break;
            }
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Extracts the boolean value of the top-level property named "ReadResponse" from input message's Resource.
        /// </summary>
        /// <param name="msg">Request message</param>
        /// <returns>the boolean value if present in message's Resource; otherwise, false</returns>
        private bool ExtractReadFlag(InputNG msg)
        {
            var logContext = CreateLogContext(msg);

            if (msg?.Resource is null)
            {
                Log.Debug($"ReadResponse flag defaulting to false: msg.Resource is null. {logContext}");
                return false;
            }

            try
            {
                if (msg.Resource.TryGetPropertyValue(ReadResponseJsonPropertyName, out var node))
                {
                    // Only a JSON boolean is accepted. The string "true" or the number 1 falls
                    // through to the default of false.
                    if (node is JsonValue jv && jv.TryGetValue<bool>(out var b))
                    {
                        return b;
                    }

                    Log.Error($"ReadResponse flag present but not a boolean. Defaulting to false. {logContext}");
                    return false;
                }

                Log.Error($"ReadResponse flag not present. Defaulting to false. {logContext}");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception while parsing ReadResponse flag. Defaulting to false. {logContext}", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds result indicating success or error.
        /// </summary>
        /// <param name="responseDef"></param>
        /// <param name="success"></param>
        /// <param name="text"></param>
        /// <param name="msg"></param>
        /// <param name="connectionStatusEvent"></param>
        /// <param name="resource"></param>
        /// <returns>Alert message carrying the operation result</returns>
        private static InputNG ResultOperationIdAlert(CustomLongRunningResponse responseDef, bool success, string text,
            InputNG msg, ConnectionStatusEvent connectionStatusEvent = ConnectionStatusEvent.None,
            JsonNode resource = null) =>
            new InputNG(
                responseDef.AlertResultMessageId,
                ConnectionInfo.Default)
            {
                OperationId = msg.OperationId,
                DeviceId = msg.DeviceId,
                DeviceType = msg.DeviceType,
                ApiId = msg.ApiId,
                ApiInstanceId = msg.ApiInstanceId,
                OperationResult = success ? responseDef.SuccessId : responseDef.FailureId,
                TransactionId = TransactionHelper.GetTransactionId(),
                Resource = resource,
                PAtoMSMessageMetrics = new()
                { PAToMSMessageType = PAToMSMessageType.Alert },
                ErrorMessage = text,
                ConnectionStatusEvent = connectionStatusEvent
            };

        #endregion

        #region Private ProcessDeviceActionAsync split helpers

        protected override async Task<InputNG> HandleAsync(InputNG request, SettingsNG settings = null, CancellationToken ct = default)
        {
            return await ProcessDeviceActionAsync(request, settings);
        }

        protected override bool CanHandleRequest(InputNG request)
        {
            var deviceConnectionType = RestStateObject
                .Instance
                .GetApiDefinitions(request.ApiId);
            // Requests for the API definition with this id are excluded from this handler even
            // when it uses TCP.
            bool isNotPollingRequest = deviceConnectionType?.Id != "82E49A89-6AAB-4774-8450-6737FE666D26";
            return deviceConnectionType?.ConnectionType ==
                   ConnectionType.Tcp &&
                   isNotPollingRequest;
        }

        
        #endregion

        #region Private ProcessDeviceActionAsync helper methods

        /// <summary>
        /// Validates the request message and confirms the <c>ApiId</c> parameter is present
        /// </summary>
        private InputNG ValidateInputMessage(InputNG msg, string ctx)
        {
            if(msg is null)
            {
                Log.Error($"ProcessDeviceActionAsync called with null message. {ctx}");
                // With no message there is no operation id, so the error is not tied to any
                // operation.
                return Error("Internal error: Empty request message.");
            }
            if (string.IsNullOrWhiteSpace(msg.ApiId))
            {
                Log.Error($"ProcessDeviceActionAsync missing ApiId. {ctx}");
                return Error("Internal error: API identifier is missing.", msg.OperationId);
            }
            return null;
        }

        /// <summary>
        /// Retrieves the API definitions, settings and resolved endpoint of the protocol request.
        /// </summary>
        private async Task<Result<TcpDeviceActionRequestState>> TryBuildRequestStateAsync(
            InputNG msg, string ctx, SettingsNG settingsNg)
        {
            try
            {
                if (TcpConnection == null)
                {
                    throw new Exception("Internal error: Transport connection is not configured.");
                }

                var apiDefinitions = RestStateObject.Instance.GetApiDefinitions(msg.ApiId);
                if (apiDefinitions == null)
                {
                    throw new Exception($"API definitions not found for API {msg.ApiId}");
                }

                // The error response's text becomes the exception message, so the caller returns
                // the same wording inside a fresh error response.
                if (!TryResolveSettings(msg, apiDefinitions, settingsNg, ctx, out var settings, out var errorResponse))
                {
                    throw new Exception(errorResponse.ErrorMessage);
                }

                var (resolved, ipEndPoint, resolveError) = await NetworkHelper.ResolveToIpEndpointAsync(settings.ApiIpAddress);
                if (!resolved)
                {
                    throw resolveError;
                }

                return Result<TcpDeviceActionRequestState>.Success(new TcpDeviceActionRequestState
                {
                    ApiDefinitions = apiDefinitions,
                    Settings = settings,
                    IpEndPoint = ipEndPoint
                });
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message} {ctx}");
                return Result<TcpDeviceActionRequestState>.Failure(ex);
            }
        }

        /// <summary>
        /// Resolves the request settings. Register/Discover/Import requests carry nested settings, while
        /// ordinary requests relies on cached protocol settings.
        /// </summary>
        private bool TryResolveSettings(InputNG msg, RestAPI apiDefinitions, SettingsNG settingsNg,
            string ctx, out RestSettings settings, out InputNG errorResponse)
        {
            settings = null;
            errorResponse = null;

            // DiscoverDevices is absent from this list, so it uses the cached settings of an
            // already registered instance, while the listed requests carry their own settings.
            var isRegisterOrDiscoveryRequest =
                msg.MessageId is
                    "RegisterAPI" or
                    "SearchNewDevices" or
                    "BulkImportDevices" or
                    "InitializeProtocol4";

            if (isRegisterOrDiscoveryRequest)
            {
                try
                {
                    if (settingsNg != null)
                    {
                        // The cast throws if the supplied settings are not RestSettings. The catch
                        // below turns that into the invalid-settings error.
                        settings = (RestSettings)settingsNg;
                    }
                    else
                    {
                        var settingsNode = msg.GetValue<JsonNode>("Settings");

                        if (settingsNode is null)
                        {
                            Log.Error($"Register request missing 'settings'. {ctx}");
                            errorResponse = Error("Register request missing 'settings'.", msg.OperationId);
                            return false;
                        }

                        settings = settingsNode.Deserialize<RestSettings>(JsonSerializerOptions);
                        if (settings is null)
                        {
                            Log.Error($"Failed to parse 'settings' in Register request. {ctx}");
                            errorResponse = Error("Failed to parse 'settings' in Register request.", msg.OperationId);
                            return false;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to deserialize Register settings. {ctx}", ex);
                    errorResponse = Error("Invalid 'settings' payload in Register request.", ex, msg.OperationId);
                    return false;
                }
            }
            
            // Ordinary requests need settings cached for this exact API and instance pair. Without
            // them the request fails as not initialized.
            settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);

            if (settings is null)
            {
                Log.Error($"Protocol stack is not initialized for instance {msg.ApiInstanceId} of API {msg.ApiId}. {ctx}");
                errorResponse = Error($"Protocol stack is not initialized for instance {msg.ApiInstanceId} of API {msg.ApiId}",
                    msg.OperationId);
                return false;
            }

            return true;
        }

        private static bool IsTechnicalRequest(InputNG msg) =>
            msg.MessageId is
                "DiscoverDevices" or
                "RegisterAPI" or
                "BulkImportDevices" or
                "SearchNewDevices" or
                "InitializeProtocol4";

        private static string CreateLogContext(InputNG msg, IPEndPoint ipEndPoint = null) =>
            $"ApiId={msg?.ApiId}, InstanceId={msg?.ApiInstanceId}, DeviceId={msg?.DeviceId}, DeviceType={msg?.DeviceType}, " +
            $"MsgId={msg?.MessageId}, OpId={msg?.OperationId}" +
            (ipEndPoint is null ? string.Empty : $", Endpoint={ipEndPoint}");

        private Task<InputNG> ProcessTechnicalRequestAsync(InputNG msg, TcpDeviceActionRequestState state)
        {
            // Only DiscoverDevices sends a NewDevices message to the platform. The other technical
            // requests hand their devices to the new device notifier.
            var sendNewDeviceMessages = msg.MessageId == "DiscoverDevices";

            return DiscoverTcpDevicesAsync(
                msg,
                state.ApiDefinitions,
                state.Settings,
                state.IpEndPoint,
                sendNewDeviceMessages);
        }

        private async Task<InputNG> ProcessOrdinaryRequestAsync(InputNG msg, TcpDeviceActionRequestState state, string ctx)
        {
            var apiDefinitions = state.ApiDefinitions;
            var settings = state.Settings;
            var ipEndPoint = state.IpEndPoint;

            var msgDef = apiDefinitions.GetMessageDefinition<ReqRespDefinition>(msg.MessageId);
            if (msgDef == null)
            {
                Log.Error($"Unknown message '{msg.MessageId}'. {ctx}");
                return Error($"Unknown message {msg.MessageId}", msg.OperationId);
            }

            if (msgDef.RequestProcessing == RequestProcessingFlag.NotSupported)
            {
                Log.Error($"Action not supported by device. {ctx}");
                return Error(
                    $"Action {msg.MessageId} is not supported by device {msg.DeviceId} of type {msg.DeviceType}",
                    msg.OperationId);
            }

            switch (msgDef.RequestProcessing)
            {
                case RequestProcessingFlag.GetValueDirectConnection:
                    Log.Debug($"Processing GetValueDirectConnection. {ctx}");
                    // Value reads always wait for a reply, whatever the request's ReadResponse
                    // flag says.
                    return await ProcessDeviceActionRequestAndHandleResponseAsync(
                        msg,
                        settings,
                        ipEndPoint,
                        msgDef,
                        readResponse: true,
                        isBase64: false);

                case RequestProcessingFlag.PushCommandDirectConnection:
                    // A missing or non-boolean ReadResponse flag means false, so the command is
                    // sent without waiting for a reply.
                    var action = ExtractReadFlag(msg);
                    Log.Debug($"Processing PushCommandDirectConnection. ReadResponse={action}. {ctx}");
                    return await ProcessDeviceActionRequestAndHandleResponseAsync(
                        msg,
                        settings,
                        ipEndPoint,
                        msgDef,
                        readResponse: action,
                        isBase64: false);

                case RequestProcessingFlag.PushFileDirectConnection:
                    var isFwUpdate = ExtractReadFlag(msg);
                    Log.Debug($"Processing PushFileDirectConnection. ReadResponse={isFwUpdate}. {ctx}");
                    // File pushes convert the payload with the base64 flag set, while all other
                    // requests convert it as plain text.
                    return await ProcessDeviceActionRequestAndHandleResponseAsync(
                        msg,
                        settings,
                        ipEndPoint,
                        msgDef,
                        readResponse: isFwUpdate,
                        isBase64: true);

                case RequestProcessingFlag.DownloadFirmwareFileFromFilestoreAndPushToDevice:
                    Log.Debug($"Processing DownloadFirmwareFileFromFilestoreAndPushToDevice. {ctx}");
                    return await ProcessDeviceActionPushFileFromFileStoreAsync(
                        msg,
                        settings,
                        ipEndPoint,
                        msgDef);

                case RequestProcessingFlag.Regular:
                    Log.Debug($"Processing Regular. {ctx}");
                    return await ProcessDeviceActionRequestAndHandleResponseAsync(
                        msg,
                        settings,
                        ipEndPoint,
                        msgDef,
                        readResponse:true,
                        isBase64: false);

                default:
                    Log.Error($"Unknown request processing mode '{msgDef.RequestProcessing}'. {ctx}");
                    return Error($"Unknown request processing mode for message {msg.MessageId}", msg.OperationId);
            }
        }

        #endregion
    }
}
