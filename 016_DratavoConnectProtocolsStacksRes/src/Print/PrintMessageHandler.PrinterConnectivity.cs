/*
 * Checks, for a BulkImportDevices request, that a printer at the configured address answers as one
 * of the expected devices. The printer definition is selected by manufacturer, model and print
 * language from the API definition. Its payload template, filled from the request message and
 * settings, is sent over TCP, and the reply is parsed back into discovered devices. Failures
 * detected at each step return an Error message instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using static Dratavo.Connect.Protocols.Stacks.Base.BaseMessageHandler<Dratavo.Connect.Protocols.Stacks.Rest.Utilities.RestAPI, Dratavo.Connect.Protocols.Stacks.Rest.Utilities.ReqRespDefinition>;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Print
{
    public partial class PrintMessageHandler : BaseLinkedHandler, IMessageHandler<InputNG>
    {
        private async Task<InputNG> ValidatePrinterConnectivityAsync(RequestTransaction requestTransaction, RestAPI? apiDef)
        {
            // Uses RequestTransaction.Deconstruct. Settings are non-null here because
            // HandlePrintMessageAsync only calls this when settings are present.
            var (msg, settings) = requestTransaction;

            var printerDefId = new PrinterDefId(settings.Manufacturer, settings.Model, settings.PrintLanguage);
            if (apiDef == null || !apiDef.GenericTcpPrinterDefs.TryGetValue(printerDefId, out var printerDef))
            {
                return Error($"Printer definition not found for {printerDefId}", true);
            }

            var (isOk, ipEndpoint, ex) = await NetworkHelper.ResolveToIpEndpointAsync(settings.ApiIpAddress, settings.Port);
            if (!isOk)
            {
                return Error(ex!.Message, true);
            }

            // The same two inputs feed both the request payload and the parsing of the reply.
            var parserInputs = new List<BaseParserObject>
            {
                msg, settings
            };
            // Fully qualified because TcpConnection inside this class names the property.
            var payload = global::Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection.TcpConnection.ConvertPayloadToByteArray(
                JsonParserUtilsNG.GetPayload(parserInputs, printerDef.PayloadParams, printerDef.PayloadTemplate, printerDef.PayloadHandlingFlag), false);

            var responseTimeout = RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);
            using var cts = new CancellationTokenSource(responseTimeout);

            var result = await TcpConnection.ExecuteRequestAsync(ipEndpoint, settings, payload, true, cts.Token);
            if (result.IsError)
            {
                return Error(
                    result.IsTransportTimeout ? $"Time out waiting for {ipEndpoint}" :
                    result.IsServerError ? $"API Server Error for {ipEndpoint}" :
                    $"Error for {ipEndpoint}", true);
            }

            var parseResult = RestDataParser.Parse(result.Result, printerDef, parserInputs, out var discoveredDevices);
            if (parseResult.IsError)
            {
                Log.Error($"Failed to parse response from printer {settings.ApiIpAddress}:{settings.Port} {parseResult.ErrorMsg}");
                return Error($"Failed to parse response from printer {settings.ApiIpAddress}", false);
            }

            if (discoveredDevices == null || discoveredDevices.Count == 0)
            {
                return Error($"No printer found at {settings.ApiIpAddress}:{settings.Port} {printerDefId}", true);
            }

            // Succeeds only if every discovered device id is expected; not every expected id has
            // to appear. Example: expected [A, B] with discovered [A] passes, while discovered [A,
            // C] fails.
            var expectedDeviceIds = settings.DeviceIds.ToList();
            if (discoveredDevices.Any(x => !expectedDeviceIds.Contains(x.Id)))
            {
                return Error($"Discovered printer {settings.ApiIpAddress}:{settings.Port} but it does not match any expected device id", true);
            }

            Log.Debug($"Verified printer {settings.ApiIpAddress}:{settings.Port} with device id as expected");
            return Success($"Verified printer {settings.ApiIpAddress}:{settings.Port} with device id as expected");
        }
    }
}
