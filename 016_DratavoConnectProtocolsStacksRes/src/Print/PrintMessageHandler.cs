/*
 * Receives print and device-import messages and dispatches them by message id to the print-job and
 * connectivity logic, but only when the adapter's purpose is DirectPrint. Requests arrive either
 * through HandleAsync, which requires PrinterSettings, or through HandleMessageAsync, which sends
 * the reply itself over the PS connection. The TCP connection used for printers and the WebSocket
 * PS connection are attached and cleared through the connection methods, and the other parts of
 * this class read them.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using static Dratavo.Connect.Protocols.Stacks.Base.BaseMessageHandler<Dratavo.Connect.Protocols.Stacks.Rest.Utilities.RestAPI, Dratavo.Connect.Protocols.Stacks.Rest.Utilities.ReqRespDefinition>;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Print
{
    public partial class PrintMessageHandler : BaseLinkedHandler, IMessageHandler<InputNG>
    {
        #region - Variables -

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Used to talk to printers. Inside this class its name hides the type of the same name.
        /// </summary>
        private TcpConnection.TcpConnection TcpConnection { get; set; }

        /// <summary>
        /// WebSocket link to the PS; every reply and print status message goes out through it.
        /// </summary>
        private IConnection<InputNG> PSConnection { get; set; }

        /// <summary>
        /// Read on each call, so a change of adapter purpose takes effect on the next request.
        /// </summary>
        private static bool IsPrintPa => RestStateObject.Instance.PaPurpose == ProtocolAdapterPurpose.DirectPrint;

        /// <summary>
        /// Carries one request and its settings through handling, plus a response counter shared by
        /// every message sent for that request.
        /// </summary>
        private class RequestTransaction
        {
            private int _responseCounter;

            /// <summary>
            /// Leaves RequestMessage and Settings null, since both are getter-only.
            /// </summary>
            public RequestTransaction()
            {
            }

            public RequestTransaction(InputNG requestMessage, PrinterSettings settings) : this()
            {
                RequestMessage = requestMessage;
                Settings = settings;
            }

            public InputNG RequestMessage { get; }

            public PrinterSettings Settings { get; }

            public void Deconstruct(out InputNG msg, out PrinterSettings settings)
            {
                msg = RequestMessage;
                settings = Settings;
            }

            /// <summary>
            /// Interlocked.Increment keeps the numbers unique across concurrent device tasks; the
            /// first call returns 1.
            /// </summary>
            public int GetNextResponseSeqNo()
            {
                return Interlocked.Increment(ref _responseCounter);
            }
        }

        #endregion

        #region - IMessageHandler<InputNG> -

        protected override bool CanHandleRequest(InputNG request)
        {
            var target = request.ApiId == "82E49A89-6AAB-4774-8450-6737FE666D26";
            var messageAction = request.MessageId == "PrintRequestMessage";

            // Accepts a request that targets the fixed API id or carries a PrintRequestMessage,
            // but only in a print adapter.
            return IsPrintPa && (target || messageAction);
        }

        /// <summary>
        /// Settings that are not PrinterSettings, including null, are refused before dispatch.
        /// </summary>
        protected override async Task<InputNG> HandleAsync(InputNG request, SettingsNG? settings = null, CancellationToken ct = default)
            => settings is not PrinterSettings printerSettings
            ? Error("Provided settings is not PrinterSettings")
            : await HandlePrintMessageAsync(new RequestTransaction(request, printerSettings));

        /// <summary>
        /// Settings are null on this path, so a BulkImportDevices message arriving here gets an
        /// error reply.
        /// </summary>
        public async Task<bool> HandleMessageAsync(InputNG data, IListenerManager sender)
        {
            var result = await HandlePrintMessageAsync(new RequestTransaction(data, null));
            // Returns false when there is no reply or no PS connection to send it on.
            if (result == null || PSConnection == null)
            {
                return false;
            }

            PSConnection.Send(result, this);

            return true;
        }

        private async Task<InputNG> HandlePrintMessageAsync(RequestTransaction request)
        {
            if (!IsPrintPa)
            {
                return Error($"Unsupported request {request.RequestMessage.MessageId}");
            }

            // Looked up for every message but used only by BulkImportDevices.
            var apiDef = RestStateObject.Instance.GetApiDefinitions(request.RequestMessage.ApiId);

            switch (request.RequestMessage.MessageId)
            {
                case "PrintRequestMessage":
                    // The Success reply is returned even when validation failed. Failures and
                    // results travel separately as PrintResponseMessage and PrintAlertMessage, and
                    // device sends may still be running.
                    await ProcessPrintActionAsync(request);
                    return Success("Print request received");

                case "BulkImportDevices":
                    return request.Settings == null
                        ? Error("Provided settings is not PrinterSettings")
                        : await ValidatePrinterConnectivityAsync(request, apiDef);

                default:
                    return Error($"Unrecognized message id {request.RequestMessage.MessageId}");
            }
        }

        #endregion

        #region - IMessageHandler -

        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.WebSocket)
        {
            Log.Debug($"AddConnection: type={type}.");
            switch (type)
            {
                case ConnectionType.Tcp:
                    // A connection of the wrong concrete type makes this cast throw
                    // InvalidCastException.
                    TcpConnection = (TcpConnection.TcpConnection)connection;
                    Log.Debug("AddConnection: TcpConnection set.");
                    break;

                case ConnectionType.WebSocket:
                    PSConnection = (IConnection<InputNG>)connection;
                    Log.Debug("AddConnection: PSConnection set.");
                    break;

                default:
                    Log.Error($"Invalid connection type {type} for {nameof(PrintMessageHandler)}");
                    break;
            }
        }

        public IConnection GetConnection(ConnectionType type = ConnectionType.WebSocket)
        {
            switch (type)
            {
                case ConnectionType.Tcp:
                    return TcpConnection;
                case ConnectionType.WebSocket:
                    return PSConnection;
            }

            // Any other connection type gets null.
            Log.Error($"Invalid connection type {type} for {nameof(PrintMessageHandler)}");

            return null;
        }

        public void RemoveConnection(ConnectionType type = ConnectionType.WebSocket)
        {
            switch (type)
            {
                case ConnectionType.Tcp:
                    TcpConnection = null;
                    Log.Debug("RemoveConnection: TcpConnection cleared.");
                    break;

                case ConnectionType.WebSocket:
                    PSConnection = null;
                    Log.Debug("RemoveConnection: PSConnection cleared.");
                    break;

                default:
                    Log.Error($"Invalid connection type {type} for {nameof(PrintMessageHandler)}");
                    break;
            }
        }

        #endregion

        #region - IProtocolAdapterService -

        /// <summary>
        /// Init and Start only log.
        /// </summary>
        public void Init() => Log.Debug($"{nameof(PrintMessageHandler)}.{nameof(Init)}");

        public void Start() => Log.Debug($"{nameof(PrintMessageHandler)}.{nameof(Start)}");

        /// <summary>
        /// Closes and clears the TCP connection; the PS connection stays attached.
        /// </summary>
        public void Close()
        {
            Log.Debug($"{nameof(PrintMessageHandler)}.{nameof(Close)}: closing TcpConnection.");
            TcpConnection?.Close();
            TcpConnection = null;
        }

        #endregion
    }
}
