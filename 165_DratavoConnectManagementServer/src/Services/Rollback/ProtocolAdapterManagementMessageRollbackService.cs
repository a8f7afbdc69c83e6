/*
 * Sends a rollback action to a protocol adapter through the transaction engine and can keep a
 * callback for the reply. SendRollbackMessageToPaAsync looks up the adapter and rejects an Unknown
 * operation. It then wraps the serialized rollback info in a low-priority action with a new
 * request ID, stores the optional callback under that ID and sends the message.
 * ProcessRollbackResponseAsync takes the callback for a response's request ID out of the shared
 * map and awaits it. Both methods log exceptions and do not pass them on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.Protocols.Utilities.PACommon.Rollback;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Rollback
{
    public class ProtocolAdapterManagementMessageRollbackService : IProtocolAdapterManagementMessageRollbackService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Shared by the send and response paths and keyed by request ID; the concurrent dictionary
        /// lets both methods use it at the same time.
        /// </summary>
        private ConcurrentDictionary<uint, Func<ActionResponse, Task>> ResponseCallbacks { get; } = new();

        public ProtocolAdapterManagementMessageRollbackService(IProtocolAdaptersService protocolAdaptersService, ICommunicationService communicationService, IActionCreationService actionCreationService)
        {
            ProtocolAdaptersService = protocolAdaptersService;
            CommunicationService = communicationService;
            ActionCreationService = actionCreationService;
        }

        private IProtocolAdaptersService ProtocolAdaptersService { get; }
        private ICommunicationService CommunicationService { get; }
        private IActionCreationService ActionCreationService { get; }

        public async Task ProcessRollbackResponseAsync(ActionResponse actionResponse)
        {
            try
            {
                // TryRemove makes each callback run at most once, and a response whose request ID
                // has no entry, or has already been handled, is ignored.
                if (ResponseCallbacks.TryRemove(actionResponse.RequestId, out var callback))
                {
                    Log.Debug("Executing stored callback for request ID {ActionResponseRequestId}", actionResponse.RequestId);
                    // An exception from the callback is caught below and logged, so the caller
                    // never sees it.
                    await callback(actionResponse).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when processing response to rollback action");
            }
        }

        public async Task SendRollbackMessageToPaAsync(int protocolAdapterId, ManagementMessageRollbackInfo mmrInfo, Func<ActionResponse, Task>? responseCallback = null)
        {
            // Declared outside the try so the catch block can log the adapter ID; it is still null
            // if the lookup itself threw.
            DataStructures.SystemComponentEntities.ProtocolAdapter protocolAdapter = null;
            try
            {
                protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);

                if (protocolAdapter == null)
                {
                    Log.Error("Failed to find protocol adapter with ID {ProtocolAdapterId}", protocolAdapterId);
                    return;
                }

                // An Unknown operation is rejected before any action is built or any callback is
                // stored.
                if (mmrInfo.RollbackOperation == RollbackOperation.Unknown)
                {
                    Log.Error("Rollback operation to protocol adapter {ProtocolAdapterInternalId} was not defined", protocolAdapter.InternalId);
                    return;
                }

                Log.Debug("Sending rollback message for operation {MmrInfoRollbackInfo} to protocol adapter {ProtocolAdapterInternalId}", mmrInfo.RollbackInfo, protocolAdapter.InternalId);

                // The rollback info travels as a single input whose value is "OBJECT:" followed by
                // the serialized info.
                var action = ActionCreationService.CreateAction("ManagementMessageRollback", "ManagementMessageRollback", new Dictionary<string, string>
                {
                    {"ManagementMessageRollbackJson", $"OBJECT:{mmrInfo.Serialize()}"}
                }, Dratavo.Connect.Common.ProcessingPriorities.Priorities.Low);

                // This ID links the outgoing invocation to the response that later reaches
                // ProcessRollbackResponseAsync.
                var currentRequestId = RequestIdHelper.GetNextRequestId();

                var invocation = new ProtocolAdapterActionInvocation
                {
                    Action = action,
                    RequestId = currentRequestId,
                    ProtocolAdapterId = protocolAdapter.InternalId,
                    ActionTrackingInfo = new ActionTrackingInfo()
                };

                var msg = new IncomingTransactionEngineMessage
                {
                    ProtocolAdapterAction = invocation
                };

                if (responseCallback != null)
                {
                    // The callback is stored before the message is sent, so it already exists when
                    // the response arrives; AddOrUpdate replaces any callback held under the same
                    // ID.
                    ResponseCallbacks.AddOrUpdate(currentRequestId, responseCallback, (_, _) => responseCallback);
                }

                await CommunicationService.SendMsgToTransactionEngineAsync(msg);
            }
            catch (Exception ex)
            {
                // protocolAdapter?.InternalId logs null when the exception came from the adapter
                // lookup.
                Log.Error(ex, "Exception when sending rollback message to protocol adapter {ProtocolAdapterInternalId}", protocolAdapter?.InternalId);
            }
        }
    }
}
