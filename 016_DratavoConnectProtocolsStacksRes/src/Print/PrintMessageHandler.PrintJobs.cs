/*
 * Validates a print request, converts its label template into the printer's language and delivers
 * the result to each listed device, reporting progress back over the PS connection.
 * ProcessPrintActionAsync runs the checks in order: payload validation, then the template hash,
 * then conversion. A validation failure sends one error response and stops, while a conversion
 * failure sends one error per device. After those checks pass, each device gets its own background
 * task running SendLabelToPrinterAsync, so the method returns before any label is sent. Every
 * outgoing message takes a sequence number from the shared RequestTransaction counter, including
 * messages sent from concurrent device tasks.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.PrintServer.Common.Definitions;
using Dratavo.PrintServer.Common.LanguageConverter;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Print
{
    public partial class PrintMessageHandler : BaseLinkedHandler, IMessageHandler<InputNG>
    {
        private async Task ProcessPrintActionAsync(RequestTransaction msg)
        {

            // The || short-circuits, so the hash check runs only once the payload has parsed and
            // passed validation; printRequest is non-null from then on.
            if (!TryValidatePrintRequestMessage(msg.RequestMessage, out var printRequest, out var errorMsg) ||
                !TryValidateTemplateContentHash(printRequest.Label.TemplateContent, printRequest.Label.Sha256Hash, out errorMsg))
            {
                // printRequest can be null here when deserialization failed, hence the
                // null-conditional JobId; no device id is given because the failure covers the
                // whole job.
                SendPrintResponseToPS(msg, printRequest?.JobId, null, PrintResultCode.Error, errorMsg);
                return;
            }

            var convertedTemplateResult = await ConvertPrintTemplateAsync(printRequest);
            if (convertedTemplateResult is LanguageConvertError convertedError)
            {
                // A conversion failure affects every target alike, so each device receives the
                // same error response.
                foreach (var device in printRequest.Printer.Devices)
                {
                    SendPrintResponseToPS(msg, printRequest.JobId, device.DeviceId, PrintResultCode.Error, convertedError.ErrorMessage);
                }
                return;
            }

            foreach (var device in printRequest.Printer.Devices)
            {
                // The tasks are not awaited, so devices are served in parallel.
                // SendLabelToPrinterAsync catches its own exceptions and reports them as alerts,
                // so nothing surfaces here.
                _ = Task.Run(async () =>
                  {
                      await SendLabelToPrinterAsync(msg, printRequest, device, convertedTemplateResult);
                  });
            }
        }

        /// <summary>
        /// Rules are checked in order and the first failure returns false with errorMsg set, so
        /// only one problem is reported per request.
        /// </summary>
        private bool TryValidatePrintRequestMessage(InputNG msg, out PrintRequestMessagePayload? printRequest, out string? errorMsg)
        {
            try
            {
                errorMsg = null;
                printRequest = JsonSerializer.Deserialize<PrintRequestMessagePayload>(msg.Resource, JsonSerializerOptions.Default);
                if (printRequest == null)
                {
                    errorMsg = $"Invalid argument {nameof(PrintRequestMessagePayload)}: cannot be null";
                    return false;
                }
                // Enum.TryParse without ignoreCase is case-sensitive, so the language must match a
                // PrinterLanguage member name exactly; a numeric string also parses.
                if (!Enum.TryParse<PrinterLanguage>(printRequest.Label.TemplateLanguage, out _))
                {
                    errorMsg = $"Invalid argument {nameof(PrintLabel.TemplateLanguage)}";
                    return false;
                }
                if (string.IsNullOrEmpty(printRequest.Label.TemplateContent))
                {
                    errorMsg = $"Invalid argument {nameof(PrintLabel.TemplateContent)}: cannot be empty";
                    return false;
                }
                // Zero or negative copy counts are rejected; any value from 1 upward passes.
                if (printRequest.Job.NumberOfCopies < 1)
                {
                    errorMsg = $"Invalid argument {nameof(PrintJobInfo.NumberOfCopies)}: must be greater than zero";
                    return false;
                }
                if (!Enum.TryParse<PrinterLanguage>(printRequest.Printer.PrinterLanguage, out _))
                {
                    errorMsg = $"Invalid argument {nameof(PrintersInfo.PrinterLanguage)}";
                    return false;
                }
                if (printRequest.Printer.Devices.Count < 1)
                {
                    errorMsg = $"Invalid argument {nameof(PrintersInfo.Devices)}: must not be empty";
                    return false;
                }
                // A device id of PDF is accepted only as the sole device: [PDF] passes but [PDF,
                // P1] fails. A PDF device skips the address and port checks below because it is
                // never contacted over the network.
                foreach (var printerDevice in printRequest.Printer.Devices)
                {
                    if (printerDevice.DeviceId == "PDF")
                    {
                        if (printRequest.Printer.Devices.Count == 1)
                        {
                            continue;
                        }
                        errorMsg = "Invalid argument Devices: only 1 type of printer is allowed";
                        return false;
                    }
                    if (string.IsNullOrEmpty(printerDevice.DeviceId) || string.IsNullOrEmpty(printerDevice.Address))
                    {
                        errorMsg = $"Invalid argument {nameof(PrinterDevice)}: {printerDevice.DeviceId} {printerDevice.Address}";
                        return false;
                    }
                    // Valid ports are 1 to 65535 inclusive.
                    if (printerDevice.Port <= 0 || printerDevice.Port > 65535)
                    {
                        errorMsg = $"Invalid argument {nameof(PrinterDevice.Port)}: {printerDevice.Address}:{printerDevice.Port}";
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown by the checks above, such as a missing
                // Label, Job or Printer object, so those are reported as a deserialization failure
                // too.
                printRequest = null;
                errorMsg = $"Failed to deserialize {nameof(PrintRequestMessagePayload)}";
                Log.Error(errorMsg, ex);
                return false;
            }
        }

        /// <summary>
        /// An empty template passes without a hash, but in this flow the payload check has already
        /// rejected empty content, so the hash is always required here. The comparison is ordinal
        /// and case-sensitive, so expectedHash must be in exactly the format HashHelper produces.
        /// </summary>
        private bool TryValidateTemplateContentHash(string? templateContent, string? expectedHash, out string? errorMsg)
        {
            errorMsg = null;

            if (string.IsNullOrEmpty(templateContent))
            {
                return true;
            }
            if (string.IsNullOrEmpty(expectedHash))
            {
                errorMsg = $"Invalid argument {nameof(PrintLabel.Sha256Hash)}: hash is missing";
                return false;
            }

            var computedHash = HashHelper.ComputeSha256Hash(templateContent);
            if (computedHash != expectedHash)
            {
                errorMsg = $"Invalid argument {nameof(PrintLabel.TemplateContent)}: hash mismatch";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Failures come back as a LanguageConvertError rather than an exception. Success is either
        /// a string result for pass-through or whatever the converter returns.
        /// </summary>
        private async Task<LanguageConvertResult> ConvertPrintTemplateAsync(PrintRequestMessagePayload printRequest)
        {
            // Languages that are identical, ignoring case, need no conversion, so the template
            // text is passed through unchanged.
            if (string.Equals(printRequest.Label.TemplateLanguage, printRequest.Printer.PrinterLanguage, StringComparison.OrdinalIgnoreCase))
            {
                return new LangugeConvertStringResult(printRequest.Label.TemplateContent);
            }

            var languageConvertService = RestStateObject.Instance.LanguageConverterService;
            if (languageConvertService == null)
            {
                return new LanguageConvertError($"Language converter module is not initialized");
            }

            // Only the first converter registered for the language pair is used.
            if (!languageConvertService.TryGetFirstConverter(printRequest.Label.TemplateLanguage, printRequest.Printer.PrinterLanguage, out var convertor))
            {
                return new LanguageConvertError($"No matching printer language converter: {printRequest.Printer.PrinterLanguage}");
            }

            try
            {
                Log.Debug($"Converting template using converter {convertor!.Name} from {printRequest.Label.TemplateLanguage} to {printRequest.Printer.PrinterLanguage}...");
                return await convertor.ExecuteAsync(printRequest.Label, printRequest.Printer);
            }
            catch (Exception ex)
            {
                // A converter exception becomes an error result, so the caller reports it per
                // device instead of failing the request.
                Log.Error($"Language converter module {convertor?.Name} throws exception: {ex.Message}", ex);
                return new LanguageConvertError($"Language converter module {convertor?.Name} throws exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs on its own background task per device and does not let exceptions escape: an
        /// unresolved address, a transport error or an unusable conversion result all end in the
        /// catch block as an Error alert for this device.
        /// </summary>
        private async Task SendLabelToPrinterAsync(
            RequestTransaction msg, PrintRequestMessagePayload printRequest,
            PrinterDevice device, LanguageConvertResult convertResult)
        {
            try
            {
                // PDF targets are not contacted; the converted output itself goes back to the PS
                // as a Base64 artifact in the success alert.
                if (device.DeviceId.Equals("PDF"))
                {
                    // A string result is UTF-8 encoded before Base64, and a null result becomes an
                    // empty Base64 string. Any other result type leaves the artifact null.
                    var artifact = convertResult switch
                    {
                        LangugeConvertStringResult pdfString => Convert.ToBase64String(Encoding.UTF8.GetBytes(pdfString.Result ?? string.Empty)),
                        LangugeConvertByteResult pdfByte => Convert.ToBase64String(pdfByte.Result ?? Array.Empty<byte>()),
                        _ => null
                    };
                    SendPrintResultAlertToPS(msg, printRequest.JobId, device.DeviceId, PrintResultCode.Success, $"Print successfully for {device}", artifact);
                    return;
                }

                var (isOk, ipEndpoint, ex) = await NetworkHelper.ResolveToIpEndpointAsync(device.Address, device.Port);
                if (!isOk)
                {
                    // The resolver's exception is rethrown so that the catch below reports its
                    // message.
                    throw ex!;
                }

                // Inside this class the simple name TcpConnection binds to the property, so the
                // static ConvertPayloadToByteArray is reached through its fully qualified type
                // name.
                var labelPayload = convertResult switch
                {
                    LangugeConvertByteResult byteResult => byteResult.Result!,
                    LangugeConvertStringResult stringResult => global::Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection.TcpConnection.ConvertPayloadToByteArray(stringResult.Result, false),
                    _ => throw new InvalidOperationException("Cannot send to printer because of language conversion error")
                };

                // The send is bounded by a timeout derived from the request's transaction expiry
                // time, and the token source cancels after it.
                var responseTimeout = RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.RequestMessage.UnixTransactionExpiryTime);
                using var cts = new CancellationTokenSource(responseTimeout);

                var settings = new RestSettings { UseTls = device.UseTls };
                // The callback sends a PrinterConnected PrintResponseMessage, so one device can
                // produce both a response and a later alert.
                var result = await TcpConnection.ExecuteRequestAsync(ipEndpoint, settings, labelPayload, false, cts.Token,
                    () => SendPrintResponseToPS(msg, printRequest.JobId, device.DeviceId, PrintResultCode.PrinterConnected, $"TCP Connection to {device} is opened"));

                if (result.IsError)
                {
                    // Error results are turned into an exception so that timeouts, server errors
                    // and other errors share the single reporting path in the catch block.
                    throw new Exception(
                        result.IsTransportTimeout ? $"Time out waiting for {device} {ipEndpoint}" :
                        result.IsServerError ? $"API Server Error for {device} {ipEndpoint}" :
                        $"Error for {device} {ipEndpoint}");
                }

                SendPrintResultAlertToPS(msg, printRequest.JobId, device.DeviceId, PrintResultCode.Success, $"Successfully sent label to device {ipEndpoint}");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to send label to printer {device}", ex);
                SendPrintResultAlertToPS(msg, printRequest.JobId, device.DeviceId, PrintResultCode.Error, ex.Message);
            }
        }

        /// <summary>
        /// Echoes the request's operation and transaction ids so the PS can match the response to
        /// its request. When no PS connection is set, the message is dropped.
        /// </summary>
        private void SendPrintResponseToPS(RequestTransaction requestTransaction, string? jobId, string? deviceId, PrintResultCode resultCode, string? result)
        {
            var msg = requestTransaction.RequestMessage;
            var output = new InputNG("PrintResponseMessage", msg.Connection)
            {
                OperationId = msg.OperationId,
                TransactionId = msg.TransactionId,
            };
            // The transaction id list is copied only when the request carries entries.
            if (msg.TransactionIdList is { Count: > 0 })
            {
                output.TransactionIdList!.AddRange(msg.TransactionIdList);
            }
            var payload = new PrintResponseMessagePayload
            {
                TransactionSequenceNo = requestTransaction.GetNextResponseSeqNo(),
                ResultCode = resultCode,
                ResultMessage = result!,
                JobId = jobId,
                DeviceId = deviceId,
            };

            output.Resource = JsonSerializer.SerializeToNode(payload);

            PSConnection?.Send(output, this);
        }

        /// <summary>
        /// Uses the same envelope as SendPrintResponseToPS but sends a PrintAlertMessage, which
        /// carries final per-device results and may carry an artifact.
        /// </summary>
        private void SendPrintResultAlertToPS(RequestTransaction requestTransaction, string? jobId, string? deviceId, PrintResultCode resultCode, string? result, string? artifact = null)
        {
            var msg = requestTransaction.RequestMessage;
            var output = new InputNG("PrintAlertMessage", msg.Connection)
            {
                OperationId = msg.OperationId,
                TransactionId = msg.TransactionId,
            };
            if (msg.TransactionIdList is { Count: > 0 })
            {
                output.TransactionIdList!.AddRange(msg.TransactionIdList);
            }
            // The hash covers the Base64 artifact text, not the decoded bytes; a null or empty
            // artifact gets no hash.
            var artifactHash = string.IsNullOrEmpty(artifact)
                ? null
                : HashHelper.ComputeSha256Hash(artifact);
            var payload = new PrintAlertMessagePayload
            {
                TransactionSequenceNo = requestTransaction.GetNextResponseSeqNo(),
                ResultCode = resultCode,
                ResultMessage = result!,
                Artifact = artifact,
                ArtifactSha256Hash = artifactHash,
                JobId = jobId,
                DeviceId = deviceId,
            };

            output.Resource = JsonSerializer.SerializeToNode(payload);

            PSConnection?.Send(output, this);
        }
    }
}
