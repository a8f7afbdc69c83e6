/*
 * Tracks meta-transactions: actions whose result depends on alerts that protocol adapters send
 * after the action's own response. RegisterMetaTransaction stores each transaction and its alert
 * blocks in a shared collection. ProcessUnderlyingTransactionResult handles the action's response
 * and, if alerts are still awaited, starts one timeout timer per unresolved alert block.
 * TryProcessPaIncomingMessage matches incoming alerts to the stored entry and turns them into
 * result overrides. If a timer fires first, TimerExpiredHandler removes the entry and sends a
 * timeout error built for it. Responses and timeout messages both leave through the callback given
 * to the constructor.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.Timers;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.DataManipulation;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Dratavo.Connect.TransactionEngine.Messages;
using Dratavo.Connect.TransactionEngine.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions
{
    using Transaction = Dratavo.Connect.ProtocolDefinitions.Parser.Transaction;
    using Device = Dratavo.Connect.ProtocolDefinitions.Parser.Device;

    internal class MetaTransactionHandler : IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Written into each unresolved block's alert message property when a timeout message is
        /// built.
        /// </summary>
        private const string TimeoutMessageDescription = "Alert timeout";

        private const string TimeoutMessageAlertDescription = "Error";

        /// <summary>
        /// Receives every message passed to ProcessUnderlyingTransactionResult as well as each
        /// timeout message built when an alert block's timer expires.
        /// </summary>
        private readonly Action<IncomingManagementServerMessage> sendOutgoingMessage;

        /// <summary>
        /// Shared by the registration, response, alert and timer paths. An entry leaves when its
        /// response and alerts are settled or when one of its timers expires.
        /// </summary>
        private readonly MetaTransactionCollection activeMetaTransactions;

        /// <summary>
        /// Holds one timer per request id and alert block index. Timers are started only after a
        /// successful response and removed one by one as each block's alert arrives.
        /// </summary>
        protected TimeoutTimersCollection<MetatransactionTimerKey> timerPerRequestIdAlertBlockId;

        /// <summary>
        /// Looks up the protocol, device definition, profile and transaction needed to build a
        /// timeout message.
        /// </summary>
        protected MetaTransactionHandlerMessageHelper metaTransactionHandlerMessageHelper;

        public MetaTransactionHandler(Action<IncomingManagementServerMessage> sendResultMessage)
        {
            sendOutgoingMessage = sendResultMessage;
            metaTransactionHandlerMessageHelper = new MetaTransactionHandlerMessageHelper();
            activeMetaTransactions = new MetaTransactionCollection();
            // TimerExpiredHandler is registered as the expiry callback and receives the key of the
            // expired timer. Init runs right after construction, before any timer can be added.
            timerPerRequestIdAlertBlockId = new TimeoutTimersCollection<MetatransactionTimerKey>(
                "Meta transactions timer",
                new DefaultTimeTimerFactory(),
                TimerExpiredHandler,
                20);
            timerPerRequestIdAlertBlockId.Init();   
        }

        public void Dispose()
        {
            // Releases the timer collection, the only disposable state held here.
            timerPerRequestIdAlertBlockId.Dispose();
        }

        public bool CheckIsMetaTransaction(
            Action action,
            Transaction transactionDefinition)
        {
            // Decides from the transaction definition alone; the action argument is not consulted.
            return MetaTransactionHelper.CheckIsMetaTransaction(transactionDefinition);
        }

        /// <summary>
        /// Returns false and sets errorCode in two cases: the definition has no alert blocks, or an
        /// alert id is already taken by another active entry. On success errorCode is left
        /// unchanged.
        /// </summary>
        public bool RegisterMetaTransaction(
            TransactionInfo info,
            Action action,
            Transaction transactionDefinition,
            BasePAMessage msg,
            ref ErrorCodes errorCode)
        {
            if (transactionDefinition.AlertBlocks == null
                || transactionDefinition.AlertBlocks.Count == 0)
            {
                Log.Warning("Meta-transaction: alert ids are not specified for transaction {TransactionDefinitionName} ({TransactionDefinitionActionId})", transactionDefinition.Name, transactionDefinition.ActionId);
                errorCode = ErrorCodes.TransactionMissingAlertIds;
                return false;
            }

            MetaTransactionInfo newMetatransactionInfo = new MetaTransactionInfo();
            // Built from both the action and the definition. The operation id flag and the
            // exclusive alert ids read below come from this collection.
            newMetatransactionInfo.AlertBlocksCollection = new AlertBlocksCollection(action, transactionDefinition);
            newMetatransactionInfo.ActionName = transactionDefinition.Name;
            newMetatransactionInfo.ActionPriority = action.Priority;
            newMetatransactionInfo.Info = info;

            HashSet<string> exclusiveAlertIds = newMetatransactionInfo.AlertBlocksCollection.ExclusiveAlertIds;
            // With no exclusive alert ids and no operation id in use, no later alert can be
            // matched. The entry is therefore flagged, and its response is treated as final.
            if (exclusiveAlertIds.Count == 0
                && newMetatransactionInfo.OperationIdUsageFlag == OperationIdEnum.NotSpecified)
            {
                Log.Warning("Meta-transaction: all alert blocks are not active for transaction {TransactionDefinitionName} ({Name})", transactionDefinition.Name, transactionDefinition.Name);
                newMetatransactionInfo.AllAlertsNotActive = true;
            }

            // Add an operation id to the action command (result was generated in the TE)
            if (newMetatransactionInfo.OperationIdUsageFlag == OperationIdEnum.Generated)
            {
                // Format N gives 32 hex digits without hyphens. The same id is stored on the entry
                // and on TransactionInfo, keeping the two in step.
                string operationId = Guid.NewGuid().ToString("N"); 
                newMetatransactionInfo.OperationId = operationId;
                info.OperationId = operationId;
            }

            // Fails when an alert id clashes with another active entry. An entry reported back as
            // a zombie is only logged.
            if (!activeMetaTransactions.TryRegisterMetaTransaction(newMetatransactionInfo, out MetaTransactionInfo zombieMetatransactionInfo))
            {
                Log.Error(
                    "Meta-transaction (requestId:{InfoRequestId} opid:{MsgOperationId}): failed to start a new meta-transaction: at least one alert id is already used by a different meta-transaction. Alert ids: {Join}",
                    info.RequestId,
                    msg?.OperationId ?? "",
                    string.Join(", ", exclusiveAlertIds));
                errorCode = ErrorCodes.TransactionAlertIdsAlreadyUsed;
                return false;
            }

            ReportZombieTransactionIfRequired(zombieMetatransactionInfo);
            Log.Debug("Meta-transaction (requestId:{InfoRequestId} opid:{InfoOperationId}): registered. Alert ids: {Join}. Action name/actionId: {TransactionDefinitionName}/{TransactionDefinitionActionId}",
                info.RequestId,
                info.OperationId ?? "",
                string.Join(", ", exclusiveAlertIds),
                transactionDefinition.Name,
                transactionDefinition.ActionId);
            return true;
        }

        /// <summary>
        /// After updating the matching entry, always forwards the message through
        /// sendOutgoingMessage. This happens even when the message is null or lacks ActionResponse.
        /// </summary>
        public void ProcessUnderlyingTransactionResult(IncomingManagementServerMessage message)
        {
            if (message?.ActionResponse != null)
            {
                uint requestId = message.ActionResponse.RequestId;
                string operationId = message.ActionResponse.OperationId;
                string deviceInternalId = message.ActionResponse.DeviceInternalId;
                MetaTransactionInfo zombieMetatransactionInfo = null;
                if (message.ActionResponse.Success)
                {
                    // Flagged as a meta-transaction response up front. The callback clears the
                    // flag again for entries with no active alerts.
                    message.ActionResponse.IsMetatransactionResponse = true;
                    IEnumerable<AlertBlocksTimeoutsInfo> timeouts = null;
                    bool requestIdExpected = false;
                    bool alertWasReceivedBefore = false;
                    // The callback follows the same convention as in TryProcessPaIncomingMessage:
                    // returning false keeps the entry in the list to wait for alerts.
                    activeMetaTransactions.TryGetAndRemoveByRequestId(requestId, deviceInternalId, operationId, 
                        (info, zombieInfo) => {
                            zombieMetatransactionInfo = zombieInfo;
                            requestIdExpected = true;
                            info.ResponseReceived = true;
                            if (info.AllAlertsNotActive)
                            {
                                alertWasReceivedBefore = true;
                                // No states were expected, thus, do not expect long-running notification.
                                // PlatformAdapter won't handle such a notification in correct way too.
                                if (message.ActionResponse != null)
                                {
                                    message.ActionResponse.IsLongRunning = false;
                                    message.ActionResponse.IsMetatransactionResponse = false;
                                }
                                return true;
                            }

                            // Alerts that arrived before this response have already marked the
                            // entry complete or failed. No timer is needed, so the entry is
                            // released.
                            if (info.AlertBlocksCollection.AllAlertsReceived
                                 || info.AlertBlocksCollection.AnyFailed)
                            {
                                alertWasReceivedBefore = true;
                                return true;
                            }

                            // Retrieve the maximum timeout for an alert to arrive
                            timeouts = GetTimeoutValuesMs(info);
                            // Each unresolved block gets its own timer keyed by request id and
                            // block index, so TryProcessPaIncomingMessage can cancel blocks one at
                            // a time.
                            foreach (var timeoutPerAlertBlock in timeouts)
                            {
                                timerPerRequestIdAlertBlockId.AddItem(new MetatransactionTimerKey(requestId, timeoutPerAlertBlock.AlertBlockIndex), timeoutPerAlertBlock.TimeoutMs);
                            }

                            alertWasReceivedBefore = false;
                            return false;
                        });

                    // timeouts stays null when no entry matched or no timer was needed; the
                    // fallback text covers that case.
                    string timeoutInfoText = timeouts != null ? string.Join("; ", timeouts.Select(x => $"block: {x.AlertBlockIndex}, value: {x.TimeoutMs}, default: {x.Default}")) : "all alerts are received, timer is not started";
                    Log.Debug(
                        "Meta-transaction (requestId:{RequestId} opid:{OperationId}): underlying transaction successful. Request id expected = {RequestIdExpected}. Timer started = {B} (timeouts: {TimeoutInfoText}). Expected alert is already received: {AlertWasReceivedBefore}.",
                        requestId,
                        operationId ?? "",
                        requestIdExpected,
                        !alertWasReceivedBefore,
                        timeoutInfoText,
                        alertWasReceivedBefore);
                }
                else
                {
                    // A failed response ends the meta-transaction. Only the request id is passed,
                    // and the callback always returns true without starting any timer.
                    bool requestIdExpected = false;
                    activeMetaTransactions.TryGetAndRemoveByRequestId(requestId, null, null, (info, b) =>
                    {
                        requestIdExpected = true;
                        info.ResponseReceived = true;
                        return true;
                    });
                    Log.Debug(
                        "Meta-transaction (requestId:{RequestId} opid:{OperationId}): underlying transaction failed. Request id expected = {RequestIdExpected}.",
                        requestId,
                        operationId ?? "",
                        requestIdExpected);
                }

                // zombieMetatransactionInfo is set only on the success branch, so nothing is
                // logged here after a failed response.
                ReportZombieTransactionIfRequired(zombieMetatransactionInfo);
            }
            else
            {
                Log.Warning("Meta-transaction: was activated for an action without ActionResponse information: {S}", message?.ToString() ?? "?");
            }
            
            sendOutgoingMessage.Invoke(message);
        }

        /// <summary>
        /// Passes the configured common timeout to the alert block collection. It yields one entry
        /// per block not yet processed, each with its block index, its value and a Default flag.
        /// </summary>
        private List<AlertBlocksTimeoutsInfo> GetTimeoutValuesMs(MetaTransactionInfo metaTransactionInfo)
        {
            int commonMetatransactionTimeoutMs = TransactionSettings.GetMetatransactionTimeoutMs(); 
            
            List<AlertBlocksTimeoutsInfo> timeout = metaTransactionInfo
                .AlertBlocksCollection.GetTimeoutPerNotProcessedAlertBlock(commonMetatransactionTimeoutMs);
            
            return timeout;
        }

        /// <summary>
        /// Sorts a protocol adapter message into NotAlert, UnknownAlert or ExpectedAlert. For an
        /// expected alert it fills TransactionOverrides with the originating action's request id,
        /// batch id, name, priority and the alert description.
        /// </summary>
        public AlertProcessingResult TryProcessPaIncomingMessage(BasePAMessage msg)
        {
            var result = new AlertProcessingResult();
            result.Status = AlertProcessingStatus.NotAlert;
            
            // Only request ids above uint.MaxValue / 2 = 2147483647 count as alerts. For example,
            // 2147483647 returns NotAlert while 2147483648 continues.
            if (msg.RequestId <= uint.MaxValue / 2)
            {
                return result;
            }

            result.Status = AlertProcessingStatus.UnknownAlert;
            // From here the status is UnknownAlert unless the callback matches an entry. A missing
            // device id or message id stops the check at this point.
            if (string.IsNullOrEmpty(msg.DeviceId) || string.IsNullOrEmpty(msg.MessageId))
            {
                return result;                
            }

            string receivedAlertId = null;
            uint requestId = 0;
            bool expectedAlert = false;
            bool alertReceivedBeforeResponse = false;

            AlertBlocksUpdateInfo alertBlocksInfo = default;
            // The callback returns true to drop the entry and false to keep it. The status and
            // overrides are written into result from inside it.
            activeMetaTransactions.TryUpdateAndRemoveByPaMessage(msg, (alertId, info, description) =>
            {
                receivedAlertId = alertId;
                requestId = info.RequestId;
                alertReceivedBeforeResponse = !info.ResponseReceived;

                alertBlocksInfo = info.AlertBlocksCollection.ProcessIncomingAlertId(alertId);
                // A repeated alert for a block that is already resolved changes nothing, and the
                // status stays UnknownAlert.
                if (!alertBlocksInfo.Processed)
                {
                    Log.Debug(
                        "Meta-transaction (requestId:{RequestId} opid:{MsgOperationId}) received alert {AlertId} for already resolved alert block, ignoring",
                        requestId,
                        msg?.OperationId ?? "",
                        alertId);

                    return false;
                }

                expectedAlert = true;

                // A single failed block makes the whole result unsuccessful. Like the arrival of
                // all blocks, it counts as final.
                bool hasAnyErrorAlert = info.AlertBlocksCollection.AnyFailed;

                result.TransactionOverrides.RequestId = info.RequestId;
                result.TransactionOverrides.BatchTransactionId = info.Info.BatchTransactionId;
                result.TransactionOverrides.ActionName = info.ActionName;
                result.TransactionOverrides.ActionPriority = info.ActionPriority; 
                result.TransactionOverrides.Message = description;

                result.Status = AlertProcessingStatus.ExpectedAlert;
                result.SetOverridesStatus(success: !hasAnyErrorAlert);

                bool allAlertsReceivedOrHasError = info.AlertBlocksCollection.AllAlertsReceived || hasAnyErrorAlert;
                // ActionTrackingInfo is attached only to the final result, whether it ends in
                // success or in a failed block.
                if (allAlertsReceivedOrHasError)
                {
                    result.TransactionOverrides.ActionTrackingInfo = info.Info.ActionTrackingInfo;
                }

                // Timers exist only after the response, so they are cancelled only in this branch.
                // The timer of the block that just arrived is removed first.
                if (info.ResponseReceived)
                {
                    timerPerRequestIdAlertBlockId.RemoveItem(new MetatransactionTimerKey(info.RequestId, alertBlocksInfo.AlertBlockIndex));

                    if (allAlertsReceivedOrHasError)
                    {
                        // Cancels the timers of the remaining unresolved blocks, which matters
                        // when a failed block ends the transaction early. It runs before
                        // MarkAllAsProcessed, while those blocks still count as unresolved.
                        StopNotProcessedAlertBlocksTimersExcept(info, requestId);
                        info.AlertBlocksCollection.MarkAllAsProcessed();

                        // Final alert positive, then confirm an action
                        return true;
                    }

                    // Keep in the list and send the result alert for a meta transaction
                    result.TransactionOverrides.IsMetatransactionResponse = true;
                    return false;
                }

                // Before the response, a completed entry is marked but kept.
                // ProcessUnderlyingTransactionResult then sees AllAlertsReceived or AnyFailed,
                // starts no timer and releases it.
                if (allAlertsReceivedOrHasError)
                {
                    info.AlertBlocksCollection.MarkAllAsProcessed();
                    return false;
                }

                // An intermediate alert arrived before the response. The entry stays and later
                // gets timers for the blocks still open.
                result.TransactionOverrides.IsMetatransactionResponse = true;
                return false;
            });

            if (expectedAlert)
            {
                Log.Debug(
                    "Meta-transaction (requestId:{RequestId} opid:{MsgOperationId}): alert received (alert id = {ReceivedAlertId}). Received alerts {SuccessfulAlertBlocks} (of {TotalAlertBlocks} total). Alert is received before response: {AlertReceivedBeforeResponse}",
                    requestId,
                    msg?.OperationId ?? "",
                    receivedAlertId ?? "-",
                    alertBlocksInfo.SuccessfulAlertBlocks,
                    alertBlocksInfo.TotalAlertBlocks,
                    alertReceivedBeforeResponse);
            }

            return result;
        }

        /// <summary>
        /// Runs when one block's timer expires. If the entry is already gone, settled by its alerts
        /// or by a failed response, nothing is sent.
        /// </summary>
        protected void TimerExpiredHandler(MetatransactionTimerKey timerKey)
        {
            var (requestId, alertBlockIndex) = timerKey;
            try
            {
                // Because the entry is removed first, a second timer expiring for the same request
                // finds no entry and sends nothing.
                if (activeMetaTransactions.TryRemoveByRequestId(requestId, out MetaTransactionInfo metaTransactionInfo))
                {
                    // The expired block's own timer has already fired, so it is excluded. The
                    // returned indexes are used only for logging.
                    List<int> timeoutAlertBlocksIndexes = StopNotProcessedAlertBlocksTimersExcept(
                        metaTransactionInfo,
                        requestId,
                        alertBlockIndex);

                    Log.Debug(
                        "Meta-transaction (requestId:{RequestId}): Time out of alert block {AlertBlockIndex}, other not processed blocks: {Join}",
                        requestId,
                        alertBlockIndex,
                        string.Join(", ", timeoutAlertBlocksIndexes));

                    IncomingManagementServerMessage timeoutMessage = BuildTimeoutNotificationMessage(metaTransactionInfo, alertBlockIndex);
                    sendOutgoingMessage.Invoke(timeoutMessage);
                }
            }
            catch (Exception e)
            {
                // Exceptions, including the ArgumentExceptions thrown while building the message,
                // are logged and not rethrown. The entry is already removed, so no timeout message
                // goes out for it.
                Log.Error(e, "Meta-transaction (requestId:{RequestId}): failed to process a timeout event", requestId);
            }
        }

        /// <summary>
        /// Example: unresolved blocks 0, 1 and 2 with alertBlockIndexToIgnore = 1 remove the timers
        /// for (requestId, 0) and (requestId, 2) and return [0, 2]. With no index to ignore, all
        /// three are removed.
        /// </summary>
        private List<int> StopNotProcessedAlertBlocksTimersExcept(MetaTransactionInfo metaTransactionInfo, uint requestId, int? alertBlockIndexToIgnore = null)
        {
            List<int> timeoutAlertBlocksIndexes = metaTransactionInfo
                .AlertBlocksCollection
                .GeIndexesOfNotProcessedAlertBlocks();
            
            if (alertBlockIndexToIgnore != null)
            {
                timeoutAlertBlocksIndexes.Remove(alertBlockIndexToIgnore.Value);
            }
            
            foreach (int alertBlockIndex in timeoutAlertBlocksIndexes)
            {
                timerPerRequestIdAlertBlockId.RemoveItem(new MetatransactionTimerKey(requestId, alertBlockIndex));
            }

            return timeoutAlertBlocksIndexes;
        }

        /// <summary>
        /// Throws ArgumentException for each object it cannot resolve; TimerExpiredHandler catches
        /// and logs these.
        /// </summary>
        private IncomingManagementServerMessage BuildTimeoutNotificationMessage(MetaTransactionInfo metaTransactionInfo, int alertBlockIndex)
        {
            string protocolId = metaTransactionInfo.Info.Protocold ?? "?";
            string deviceProfileApiId = metaTransactionInfo.Info.DeviceProfileApiId ?? "?";
            string profileId = metaTransactionInfo.Info.DeviceProfileId;
            // The expired block's alert message id selects the receive-initiated transaction,
            // whose id becomes the action id of the response.
            string alertMessageId = metaTransactionInfo.AlertBlocksCollection.AlertMessageIdByAlertBlockIndex(alertBlockIndex);

            metaTransactionHandlerMessageHelper.ResolveMetatransactionRelatedObjects(protocolId, deviceProfileApiId, profileId, alertMessageId, out Protocol protocol, out Device deviceDefinition, out Dictionary<string, ProfileProperty> profile, out Transaction transaction);

            // The helper stops at the first lookup that fails and leaves the later outputs null.
            // Checking in the same order therefore reports the first missing object.
            if (protocol == null)
            {
                throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): missing or invalid protocol id {protocolId}");
            }

            if (deviceDefinition == null)
            {
                throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): unrecognized device type API id:{deviceProfileApiId}");
            }

            if (profile == null)
            {
                throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): unrecognized device type:{profileId}");
            }

            if (transaction == null)
            {
                throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): failed to find action initiated with message:{alertMessageId}");
            }

            string actionId = transaction.id;
            var msgBack = MessageHelper.CreateErrorResponse(
                metaTransactionInfo.Info.Protocold,
                actionId,
                metaTransactionInfo.ActionName,
                metaTransactionInfo.Info.RequestId,
                metaTransactionInfo.Info.ActionTrackingInfo,
                metaTransactionInfo.Info.DeviceProfileId,
                metaTransactionInfo.Info.ProtocolAdapterId,
                metaTransactionInfo.Info.DeviceId,
                metaTransactionInfo.Info.ProtocolInstanceId,
                metaTransactionInfo.Info.BatchTransactionId,
                metaTransactionInfo.ActionPriority);

            var state = new State();
            // The device state is filled only when no operation id is in use. Each unresolved
            // block then gets its timeout alert id and, where paths exist, the timeout text and
            // the current UTC time.
            if (metaTransactionInfo.OperationIdUsageFlag == OperationIdEnum.NotSpecified)
            {
                foreach (AlertBlockWrapper alertBlock in metaTransactionInfo.AlertBlocksCollection.NotProcessedAlertBlocks)
                {
                    var jsonPaths = alertBlock.JsonPaths;
                    if (jsonPaths.TryGetValue(DataPointSemanticType.AlertId, out AlertBlockPathInfo alertIdJsonPath1))
                    {
                        state.UpdateState(profile, alertIdJsonPath1.SemanticPropertyId, alertBlock.TimeoutAlertId);
                    }
                    else
                    {
                        // A block with no alert id path makes the whole message fail rather than
                        // be sent partly filled.
                        throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): path to alert id is not specified");
                    }

                    if (jsonPaths.TryGetValue(DataPointSemanticType.AlertMessage, out AlertBlockPathInfo alertMessagePath1))
                    {
                        state.UpdateState(profile, alertMessagePath1.SemanticPropertyId, TimeoutMessageDescription);
                    }

                    if (jsonPaths.TryGetValue(DataPointSemanticType.AlertTimeStamp, out AlertBlockPathInfo alertTimestampPath))
                    {
                        // DateTime.ToString() formats with the current culture's default pattern.
                        state.UpdateState(profile, alertTimestampPath.SemanticPropertyId, DateTime.UtcNow.ToString());
                    }
                }
            }

            // These fields, set after CreateErrorResponse, mark the response as a failed,
            // timed-out result that carries the built state.
            msgBack.BatchTransactionId = metaTransactionInfo.Info.BatchTransactionId;
            msgBack.ErrorCode = (uint)ErrorCodes.RequestTimeout;
            msgBack.ConnectionStatusEvent = Common.Definitions.ConnectionStatusEvent.Timeout;
            msgBack.DeviceState = state;
            msgBack.Success = false;
            var timeoutMessage = new IncomingManagementServerMessage
            {
                ActionResponse = msgBack
            };
            return timeoutMessage;
        }

        private void ReportZombieTransactionIfRequired(MetaTransactionInfo zombieMetatransactionInfo)
        {
            // Only logs; nothing else is done with the returned entry here.
            if (zombieMetatransactionInfo != null)
            {
                Log.Debug("Meta-transaction (requestId:{RequestId} opid:{OperationId}): is lost, time out is expected", zombieMetatransactionInfo.RequestId, zombieMetatransactionInfo.OperationId ?? "");
            }
        }
    }
}
