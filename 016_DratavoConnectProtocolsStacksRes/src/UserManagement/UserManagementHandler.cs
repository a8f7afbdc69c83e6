/*
 * Sends transaction-engine messages that the REST API definitions flag as user-management requests
 * to a UserManagementOrchestrator, and passes all other messages down the handler chain. A batch
 * message is split into one copy per transaction ID, each paired with its device ID. Each copy's
 * Resource is deserialized into a UserRequest and bundled with REST settings and definitions. The
 * bundle is run through the orchestrator, and the reply goes back over the transaction-engine
 * connection. AddUserManagementOrchestrator must be called before any user-management request
 * arrives. Without it, each request ends in the generic exception error reply. Connections are
 * kept per type and can be set, read and cleared on their own.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using static Dratavo.Connect.Protocols.Stacks.Base.BaseMessageHandler<Dratavo.Connect.Protocols.Stacks.Rest.Utilities.RestAPI, Dratavo.Connect.Protocols.Stacks.Rest.Utilities.ReqRespDefinition>;

namespace Dratavo.Connect.Protocols.Stacks.Rest.UserManagement
{
    public class UserManagementHandler : BaseLinkedHandler,
        IMessageHandler<InputNG>, IMessageHandler<ServerConnectionEvent>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// Shared serializer options used when turning a request's Resource into a UserRequest.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        /// <summary>
        /// Set by AddUserManagementOrchestrator and used for every user-management request; it is
        /// not checked for null before use.
        /// </summary>
        private UserManagementOrchestrator orchestrator;

        /// <summary>
        /// Every reply produced by ProcessSingleUserManagementRequestAsync is sent here; while it
        /// is null, replies are dropped without any log entry.
        /// </summary>
        private IConnection<InputNG> TEConnection { get; set; }
        /// <summary>
        /// Only stored and returned by GetConnection; nothing in this class sends over it.
        /// </summary>
        private RestHttpConnection HttpConnection { get; set; }

        public void AddUserManagementOrchestrator(UserManagementOrchestrator UserManagementOrchestrator)
        {
            orchestrator = UserManagementOrchestrator ?? throw new ArgumentNullException(nameof(UserManagementOrchestrator));
        }

        /// <summary>
        /// Init, Start and Close only write a debug log entry; they need no particular call order.
        /// </summary>
        public void Init()
        {
            Log.Debug($"{nameof(UserManagementHandler)}.Init");
        }

        public void Start()
        {
            Log.Debug($"{nameof(UserManagementHandler)}.Start");
        }

        public void Close()
        {
            Log.Debug($"{nameof(UserManagementHandler)}.Close");
        }

        /// <summary>
        /// The connection is cast to the concrete type for its slot, so a connection of the wrong
        /// runtime type throws InvalidCastException. Types other than TransactionEngine and Http
        /// are logged and ignored.
        /// </summary>
        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    TEConnection = (IConnection<InputNG>)connection;
                    Log.Debug($"{nameof(UserManagementHandler)}: TEConnection set.");
                    break;
                case ConnectionType.Http:
                    HttpConnection = (RestHttpConnection)connection;
                    Log.Debug($"{nameof(UserManagementHandler)}: Http connection forwarded to orchestrator.");
                    break;
                default:
                    Log.Warn($"{nameof(UserManagementHandler)} does not manage connections of type {type}, ignoring.");
                    break;
            }
        }

        /// <summary>
        /// Returns null both for unmanaged types and for a slot that has not been set.
        /// </summary>
        public IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    return TEConnection;
                case ConnectionType.Http:
                    return HttpConnection;
                default:
                    Log.Warn($"{nameof(UserManagementHandler)} does not manage connections of type {type}.");
                    return null;
            }
        }

        public void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    TEConnection = null;
                    Log.Debug($"{nameof(UserManagementHandler)}: TEConnection cleared.");
                    break;
                case ConnectionType.Http:
                    HttpConnection = null;
                    Log.Debug($"{nameof(UserManagementHandler)}: HttpConnection cleared.");
                    break;
                default:
                    Log.Warn($"{nameof(UserManagementHandler)} does not manage connections of type {type}, ignoring.");
                    break;
            }
        }

        /// <summary>
        /// A message qualifies only when API definitions exist for its ApiId, a message definition
        /// exists for its MessageId, and that definition is flagged UserManagement.
        /// </summary>
        protected override bool CanHandleRequest(InputNG request)
        {
            var apiDefs = RestStateObject.Instance.GetApiDefinitions<RestAPI>(request.ApiId);
            var msgDef = apiDefs?.GetMessageDefinition(request.MessageId);
            return msgDef != null && msgDef.RequestProcessing == RequestProcessingFlag.UserManagement;
        }

        /// <summary>
        /// Repeats the CanHandleRequest test because ProcessSingleUserManagementRequestAsync calls
        /// this directly. It does so without settings, so settings are then looked up by API and
        /// instance ID.
        /// </summary>
        protected override async Task<InputNG?> HandleAsync(InputNG request, SettingsNG? settings = null, CancellationToken ct = default)
        {
            var apiDefs = RestStateObject.Instance.GetApiDefinitions<RestAPI>(request.ApiId);
            var msgDef = apiDefs?.GetMessageDefinition(request.MessageId);
            if (msgDef != null && msgDef.RequestProcessing == RequestProcessingFlag.UserManagement)
            {
                return await HandleUserManagementRequestAsync(request, settings, apiDefs, msgDef).ConfigureAwait(false);
            }

            return Error($"Message {request.MessageId} is not a user management request");
        }

        private async Task<InputNG> HandleUserManagementRequestAsync(InputNG request, SettingsNG? settings,
            RestAPI apiDefs, ReqRespDefinition msgDef)
        {
            try
            {
                // A missing Resource or a JSON literal null both give a null request and an error
                // reply. Malformed JSON throws instead and is caught below.
                var userRequest = request.Resource != null
                    ? JsonSerializer.Deserialize<UserRequest>(request.Resource, JsonSerializerOptions)
                    : null;
                if (userRequest == null)
                {
                    return Error("Invalid or missing user management payload");
                }

                Log.Info($"{nameof(UserManagementHandler)}: operation={request.MessageId} user={userRequest.UserName} device={request.DeviceId}");

                // Settings that are absent or not RestSettings fall back to the shared state's
                // settings for this API instance.
                var restSettings = settings as RestSettings
                                   ?? RestStateObject.Instance.GetSettings(request.ApiId, request.ApiInstanceId);
                if (restSettings == null)
                {
                    return Error("Protocol stack is not initialized: for instance " + request.ApiInstanceId + " of API " + request.ApiId);
                }

                // This object is the only thing handed to the orchestrator, so every action it
                // runs reads its inputs from here and may record an error message on it.
                var info = new PendingUserManagementInfo
                {
                    OriginalMessage = request,
                    Request = userRequest,
                    Settings = restSettings,
                    ApiDefinitions = apiDefs,
                    MessageDefinition = msgDef
                };

                var (success, message) = await orchestrator.RunAsync(info).ConfigureAwait(false);
                // The orchestrator's message becomes the reply text for both outcomes.
                return success ? Success(message) : Error(message);
            }
            catch (Exception ex)
            {
                // The exception detail goes only to the log; the reply carries a fixed text.
                Log.Error("Exception during User management", ex);
                return Error("Exception during user management operation");
            }
        }

        public async Task<bool> HandleMessageAsync(InputNG batchMsg, IListenerManager sender)
        {
            // Device IDs come from the list if present, otherwise from the single DeviceId. If
            // neither exists, the value is null, meaning no device is attached to any request.
            var deviceIds = batchMsg.DeviceIdList ?? (batchMsg.DeviceId != null ? new[] { batchMsg.DeviceId } : null);
            // Without a list, the single TransactionId forms a one-element list, so there is
            // always at least one request ID.
            var transactionIds = batchMsg.TransactionIdList ?? [batchMsg.TransactionId];

            // When device IDs are present, their count must equal the transaction ID count. For
            // example, 3 device IDs with 2 transaction IDs rejects the message before any routing,
            // even one meant for a later handler.
            if (deviceIds != null && deviceIds.Length != transactionIds.Count)
            {
                Log.Error($"Cannot execute command: device ID count ({deviceIds.Length}) and request ID count ({transactionIds.Count}) do not match for message {batchMsg.MessageId}");
                return false;
            }

            if (CanHandleRequest(batchMsg))
            {
                // A single request is awaited directly rather than through Parallel.ForEachAsync.
                if (transactionIds.Count == 1)
                {
                    await ProcessSingleUserManagementRequestAsync(batchMsg, transactionIds[0], deviceIds?[0]).ConfigureAwait(false);
                }
                else
                {
                    // Each transaction ID is paired with the device ID at the same index, and at
                    // most four requests run at once. Replies are sent as each request finishes,
                    // so their order is not fixed.
                    await Parallel.ForEachAsync(transactionIds.Select((rid, idx) => (RequestId: rid, DeviceId: deviceIds?[idx])),
                        new ParallelOptions { MaxDegreeOfParallelism = 4 },
                        async (pair, _) =>
                        {
                            await ProcessSingleUserManagementRequestAsync(batchMsg, pair.RequestId, pair.DeviceId).ConfigureAwait(false);
                        }).ConfigureAwait(false);
                }

                // True means this handler took the message; each request's outcome travels in its
                // own reply.
                return true;
            }

            // Messages this handler does not own are passed on unchanged, and the next handler's
            // result is returned.
            if (GetNextHandler() is IMessageHandler<InputNG> nextHandler)
            {
                return await nextHandler.HandleMessageAsync(batchMsg, sender).ConfigureAwait(false);
            }

            Log.Error($"No next handler available and {nameof(UserManagementHandler)} cannot handle message {batchMsg?.MessageId}");
            return false;
        }

        /// <summary>
        /// Connection events are not used here; with no next handler they are reported as handled.
        /// </summary>
        public Task<bool> HandleMessageAsync(ServerConnectionEvent data, IListenerManager sender)
        {
            return GetNextHandler() is IMessageHandler<ServerConnectionEvent> nextHandler
                ? nextHandler.HandleMessageAsync(data, sender)
                : Task.FromResult(true);
        }

        /// <summary>
        /// Builds a fresh message from the batch so parallel requests never share one instance.
        /// Each copy gets its own transaction ID and device ID.
        /// </summary>
        private async Task ProcessSingleUserManagementRequestAsync(InputNG batchMsg, uint requestId, string? deviceId)
        {
            var msg = InputNG.BuildForNewMessage(batchMsg);
            msg.TransactionId = requestId;
            msg.DeviceId = deviceId;

            InputNG? reply = await HandleAsync(msg).ConfigureAwait(false);
            if (reply != null)
            {
                reply.AssignMissingPropertiesFromIncomingMessage(msg);
                // The handler passes itself as the sender.
                TEConnection?.Send(reply, this);
            }
        }
    }
}
