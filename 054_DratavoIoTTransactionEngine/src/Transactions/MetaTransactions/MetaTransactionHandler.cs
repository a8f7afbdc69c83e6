/*
 * Tracks meta-transactions: southbound actions whose final outcome comes from later protocol
 * adapter alerts rather than from the action response alone. RegisterMetaTransaction stores a
 * MetaTransactionInfo in activeMetaTransactions. ProcessUnderlyingTransactionResult then either
 * ends the entry, if its alerts already arrived or none are active, or starts one timeout timer
 * per unresolved alert block. TryProcessPaIncomingMessage matches incoming alerts to entries,
 * updates their alert blocks and stops the matching timers. TimerExpiredHandler removes an entry
 * whose alert block timed out and sends a built error response. Alerts may arrive before or after
 * the response, so the ResponseReceived flag and the alert block states decide which of these
 * paths finally removes an entry.
 */
using System.Diagnostics;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Timers;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine.Parser;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.TransactionEngine.Communication;
using Dratavo.IoT.TransactionEngine.DataManipulation;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
using Dratavo.IoT.TransactionEngine.Messages;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;
namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    /// <summary>
    /// Monitors the alert metatransactions.
    /// Declared internal to reduce risk of the external code mismatch with the latest metatransactions support.
    /// </summary>
    internal class MetaTransactionHandler : IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Written into the alert-message data point of every unresolved alert block when a timeout
        /// response is built.
        /// </summary>
        private const string TimeoutMessageDescription = "Alert timeout";
        private const string TimeoutMessageAlertDescription = "Error";

        /// <summary>
        /// Receives both the forwarded action responses and the timeout error responses; the latter
        /// are sent from the timer callback rather than from the caller's thread.
        /// </summary>
        private readonly Action<IncomingManagementServerMessage> sendOutgoingMessage;
        /// <summary>
        /// In-flight meta-transactions; entries leave when a lookup callback returns true, or when
        /// TimerExpiredHandler removes them.
        /// </summary>
        private readonly MetaTransactionCollection activeMetaTransactions;

#pragma warning disable CS1574
        /// <summary>
        ///1 timer per request id and alert block index to account corner cases when the same transaction may arrive multiple times in a batch
        /// </summary>
        protected TimeoutTimersCollection<MetatransactionTimerKey> timerPerRequestIdAlertBlockId;
        /// <summary>
        /// Message helper
        /// </summary>
        protected MetaTransactionHandlerMessageHelper metaTransactionHandlerMessageHelper;

        /// <summary>
        /// The timer collection is created with TimerExpiredHandler as its expiry callback and
        /// initialised here, so it is ready before the first successful response adds timers.
        /// </summary>
        public MetaTransactionHandler(Action<IncomingManagementServerMessage> sendResultMessage)
        {
            
            this.sendOutgoingMessage = sendResultMessage;
            this.metaTransactionHandlerMessageHelper = new MetaTransactionHandlerMessageHelper();
            this.activeMetaTransactions = new MetaTransactionCollection();

            // Passed as the last argument of the timer collection, in milliseconds.
            const int SLEEP_TIME_BETWEEN_TRANSACTIONS_ACCEPTANCE_MS = 20;

            this.timerPerRequestIdAlertBlockId = new("Meta transactions timer",
                new DefaultTimeTimerFactory(),
                TimerExpiredHandler,
                SLEEP_TIME_BETWEEN_TRANSACTIONS_ACCEPTANCE_MS);

            this.timerPerRequestIdAlertBlockId.Init();
        }
#pragma warning restore CS1574

        /// <summary>
        /// Only the timer collection is disposed; entries still in activeMetaTransactions are left
        /// in place.
        /// </summary>
        public void Dispose()
        {
            this.timerPerRequestIdAlertBlockId.Dispose();
        }

        /// <summary>
        /// The action argument is not used; the decision rests only on the transaction definition.
        /// </summary>
        public bool CheckIsMetaTransaction(Action action, Transaction transactionDefinition)
        {
            return MetaTransactionHelper.CheckIsMetaTransaction(transactionDefinition);
        }

        /// <summary>
        /// Returns false and sets errorCode when the definition has no alert blocks or the registry
        /// rejects the entry; on success errorCode is left unchanged and the entry waits for its
        /// action response.
        /// </summary>
        public bool RegisterMetaTransaction(TransactionInfo info,
            Action action,
            Transaction transactionDefinition,
            BasePAMessage msg,
            ref ErrorCodes errorCode)
        {
            // A definition with a null or empty alert block list cannot be tracked, so
            // registration is refused.
            if (transactionDefinition.AlertBlocks == null || transactionDefinition.AlertBlocks.Count == 0)
            {
                Log.Warning("Meta-transaction: alert ids are not specified for transaction {TransactionDefinitionName} ({TransactionDefinitionActionId})",
                    transactionDefinition.Name,
                    transactionDefinition.ActionId);

                errorCode = ErrorCodes.MetaTransactionAlertIdError;

                return false;
            }

            MetaTransactionInfo metaTransactionInfo = new()
            {
                AlertBlocksCollection = new(action, transactionDefinition),
                ActionName = transactionDefinition.Name,
                ActionPriority = action.Priority,
                Info = info
            };

            // These alert ids are the ones logged below; when the registry rejects the entry, it
            // is reported as an alert id already in use.
            var allAlertIds = metaTransactionInfo.AlertBlocksCollection.ExclusiveAlertIds;

            // Such an entry is still registered. The flag makes ProcessUnderlyingTransactionResult
            // finish it at once as a plain success instead of waiting for alerts.
            if (allAlertIds.Count == 0 && metaTransactionInfo.OperationIdUsageFlag == OperationIdEnum.None)
            {
                Log.Warning("Meta-transaction: all alert blocks are not active for transaction {TransactionDefinitionName} ({Name})",
                    transactionDefinition.Name,
                    transactionDefinition.Name);

                //This Meta-Transaction has to be successful, albeit with a warning that none of the Alert Blocks were activated. In that case, the state changes in the device info.
                metaTransactionInfo.AllAlertsNotActive = true;
            }

            // With unique operation ids, a new GUID in "N" format (32 hex digits, no hyphens) is
            // stored both on the entry and on the TransactionInfo that travels back with the
            // response.
            if (metaTransactionInfo.OperationIdUsageFlag == OperationIdEnum.Unique)
            {
                var operationId = Guid.NewGuid().ToString("N");
                metaTransactionInfo.OperationId = operationId;
                info.OperationId = operationId; //sending back requires info to have the op id
            }

            // On failure nothing is registered. On success the registry may hand back an earlier
            // entry, which is only logged as lost.
            if (!this.activeMetaTransactions.TryRegisterMetaTransaction(metaTransactionInfo, out MetaTransactionInfo zombieMetatransactionInfo))
            {
                Log.Error("Meta-transaction (requestId:{InfoRequestId} opid:{MsgOperationId}): failed to start a new meta-transaction: at least one alert id is already used by a different meta-transaction. Alert ids: {Join}",
                    info.RequestId,
                    msg?.OperationId ?? "",
                    string.Join(", ", allAlertIds));

                errorCode = ErrorCodes.MetaTransactionDuplicateRequestId;

                return false;
            }

            this.ReportZombieTransactionIfRequired(zombieMetatransactionInfo);

            Log.Debug("Meta-transaction (requestId:{InfoRequestId} opid:{InfoOperationId}): registered. Alert ids: {Join}. Action name/actionId: {TransactionDefinitionName}/{TransactionDefinitionActionId}",
                info.RequestId,
                info.OperationId ?? "",
                string.Join(", ", allAlertIds),
                transactionDefinition.Name,
                transactionDefinition.ActionId);

            return true;
        }

        /// <summary>
        /// Execution phase: activated when the underlying southbound transaction returns result.
        /// </summary>
        /// <param name="message">Result</param>
        public void ProcessUnderlyingTransactionResult(IncomingManagementServerMessage message)
        {
            // Without an ActionResponse there is nothing to match, so only a warning is logged;
            // the message is still forwarded at the end.
            if (message?.ActionResponse != null)
            {
                uint requestId = message.ActionResponse.RequestId;
                var operationId = message.ActionResponse.OperationId;
                var deviceInternalId = message.ActionResponse.DeviceInternalId;

                MetaTransactionInfo zombieMetatransactionInfo = null;

                if (message.ActionResponse.Success)
                {
                    // Set by default so the forwarded response counts as part of a
                    // meta-transaction; it is cleared only for entries with no active alert
                    // blocks.
                    message.ActionResponse.IsMetatransactionResponse = true;

                    IEnumerable<AlertBlocksTimeoutsInfo> timeouts = null;

                    bool requestIdExpected = false;

                    bool alertWasReceivedBefore = false;

                    // The callback runs only when an entry matches. Returning true removes the
                    // entry; returning false keeps it waiting for alerts or timeouts.
                    this.activeMetaTransactions.TryGetAndRemoveByRequestId(requestId, deviceInternalId, operationId, (MetaTransactionInfo info, MetaTransactionInfo zombieInfo) =>
                    {
                        zombieMetatransactionInfo = zombieInfo;

                        requestIdExpected = true;

                        // Marks the entry so that alerts arriving from now on take the
                        // after-response path in TryProcessPaIncomingMessage.
                        info.ResponseReceived = true;

                        //if all alerts are not active there is no need to wait for alert
                        if (info.AllAlertsNotActive)
                        {
                            //Success
                            alertWasReceivedBefore = true;
                            if (message.ActionResponse != null)
                            {
                                // No alert will follow, so the response is reported as a final,
                                // ordinary result.
                                message.ActionResponse.IsLongRunning = false;
                                message.ActionResponse.IsMetatransactionResponse = false;
                            }
                            //Remove 
                            return true;
                        }

                        //Check for short period where alert may preceed the response
                        if (info.AlertBlocksCollection.AllAlertsReceived || info.AlertBlocksCollection.AnyFailed)
                        {
                            // An alert arrived before the response and TryProcessPaIncomingMessage
                            // kept the entry for this moment; it is removed now and no timer is
                            // started.
                            alertWasReceivedBefore = true;
                            return true;
                        }

                        //Alerts were not received yet - will wait for a timeout
                        timeouts = GetTimeoutValuesMs(info);

                        // One timer is started per unresolved block. For example, request id
                        // 0x80000005 with blocks 0 and 2 pending gets timers with keys
                        // (0x80000005, 0) and (0x80000005, 2).
                        foreach (var timeoutInfo in timeouts)
                        {
                            //Start a timer for each alert block id
                            var timerKey = new MetatransactionTimerKey(requestId, timeoutInfo.AlertBlockIndex);
                            this.timerPerRequestIdAlertBlockId.AddItem(timerKey, timeoutInfo.TimeoutMs);
                        }

                        alertWasReceivedBefore = false;

                        //Timer started, remove will happen when alert arrives or when the timer expires
                        return false;
                    });

                    // timeouts stays null when no entry matched or the entry ended before the
                    // timer step, so the fallback text is logged in those cases.
                    var timeoutText = timeouts != null ? string.Join("; ", timeouts.Select(x => $"block: {x.AlertBlockIndex}, value: {x.TimeoutMs}, default: {x.Default}")) : "all alerts are received, timer is not started";

                    Log.Debug(
                        "Meta-transaction (requestId:{RequestId} opid:{OperationId}): underlying transaction successful. Request id expected = {RequestIdExpected}. Timer started = {B} (timeouts: {TimeoutInfoText}). Expected alert is already received: {AlertWasReceivedBefore}.",
                        requestId,
                        operationId ?? "",
                        requestIdExpected,
                        !alertWasReceivedBefore,
                        timeoutText,
                        alertWasReceivedBefore);
                }
                else
                {
                    // A failed action ends the meta-transaction at once. Only the request id is
                    // used for matching, no timers are started, and the failed response is
                    // forwarded unchanged.
                    bool requestIdExpected = false;
                    this.activeMetaTransactions.TryGetAndRemoveByRequestId(requestId, null, null, (MetaTransactionInfo info, MetaTransactionInfo zombieInfo) =>
                    {
                        requestIdExpected = true;

                        info.ResponseReceived = true;

                        //Remove 
                        return true;
                    });

                    Log.Debug("Meta-transaction (requestId:{RequestId} opid:{OperationId}): underlying transaction failed. Request id expected = {RequestIdExpected}.",
                        requestId,
                        operationId ?? "",
                        requestIdExpected);
                }

                // Only the success branch can set a lost entry to report.
                this.ReportZombieTransactionIfRequired(zombieMetatransactionInfo);
            }
            else
            {
                Log.Warning("Meta-transaction: was activated for an action without ActionResponse information: {S}",
                    message?.ToString() ?? "?");
            }

            // Forwarded in every case, including when the message or its ActionResponse is null.
            this.sendOutgoingMessage(message);
        }

        /// <summary>
        /// Execution phase: activated when protocol adapter notification arrives.
        /// </summary>
        /// <param name="msg">PA notification</param>
        /// <returns>Alert processing action</returns>
        public AlertProcessingResult TryProcessPaIncomingMessage(BasePAMessage msg)
        {
            // Messages that are not alerts keep NotAlert, so the caller handles them as ordinary
            // PA messages.
            AlertProcessingResult result = new()
            {
                Status = AlertProcessingStatus.NotAlert
            };

            // Only request ids above 0x7FFFFFFF are treated as possible alerts.
            if (msg.RequestId <= 0x7FFFFFFF)
            {
                return result;
            }

            // From here the status stays UnknownAlert unless the callback below accepts the alert.
            result.Status = AlertProcessingStatus.UnknownAlert;

            // Device id and message id are both needed to match an alert to a registered entry.
            if (string.IsNullOrEmpty(msg.DeviceId) || string.IsNullOrEmpty(msg.MessageId))
            {
                return result;
            }

            string receivedAlertId = null;
            uint requestId = 0; //as we do not know it here yet
            var expectedAlert = false;

            bool alertReceivedBeforeResponse = false;

            AlertBlocksUpdateInfo alertBlocksInfo = default;

            // The callback runs for the entry matched to this message and gets the alert id and
            // its description. As in ProcessUnderlyingTransactionResult, returning true removes
            // the entry.
            this.activeMetaTransactions.TryUpdateAndRemoveByPaMessage(msg, (string alertId, MetaTransactionInfo info, string alertDescription) =>
            {
                receivedAlertId = alertId;
                requestId = info.RequestId;
                alertReceivedBeforeResponse = !info.ResponseReceived;

                // Updates the state of the alert block that owns this alert id; Processed is false
                // when that block was already resolved.
                alertBlocksInfo = info.AlertBlocksCollection.ProcessIncomingAlertId(alertId);
                if (!alertBlocksInfo.Processed)
                {
                    //This alert block was already processed, all other alert blocks are already received, but not processed yet - this is possible in theory, but not for recovery samples
                    Log.Debug("Meta-transaction (requestId:{RequestId} opid:{MsgOperationId}) received alert {AlertId} for already resolved alert block, ignoring",
                        requestId,
                        msg?.OperationId ?? "",
                        alertId);

                    // The entry is kept and the result stays UnknownAlert, because expectedAlert
                    // is never set.
                    return false;//not processed
                }

                expectedAlert = true;

                // A single failed block ends the whole meta-transaction as a failure, even while
                // other blocks are still pending.
                bool alertHasError = info.AlertBlocksCollection.AnyFailed;

                //Store the info on the received alert
                result.TransactionOverrides.RequestId = info.RequestId;
                result.TransactionOverrides.BatchTransactionId = info.Info.BatchTransactionId;
                result.TransactionOverrides.ActionName = info.ActionName;
                result.TransactionOverrides.ActionPriority = info.ActionPriority;
                result.TransactionOverrides.Message = alertDescription; //can be probably overwritten later
                result.Status = AlertProcessingStatus.ExpectedAlert;

                // Sets the override status from the failure flag; later assignments below can
                // still mark the result as intermediate.
                result.SetOverridesStatus(!alertHasError);//InProgress [overridden by the rest of the code] \ Success \ Failure
                
                // The transaction is finished once every block has its alert or any block has
                // failed.
                var allAlertBlocksProcessed = info.AlertBlocksCollection.AllAlertsReceived || alertHasError;

                if (allAlertBlocksProcessed)
                {
                    // Tracking info is attached only to the result that completes the transaction.
                    result.TransactionOverrides.ActionTrackingInfo = info.Info.ActionTrackingInfo;
                }

                // Alert before the action response: the entry is never removed here, because
                // ProcessUnderlyingTransactionResult removes it later when it sees
                // AllAlertsReceived or AnyFailed.
                if (!info.ResponseReceived)
                {
                    if (allAlertBlocksProcessed)
                    {
                        // Resolves the remaining blocks, so later alerts for them are ignored and
                        // no timers are started for them.
                        info.AlertBlocksCollection.MarkAllAsProcessed();

                        //To be processed when the response is received
                        return false;
                    }

                    //Keep for later - to be processed when the response is received
                    result.TransactionOverrides.IsMetatransactionResponse = true;

                    //And we are not removing it from the collection
                    return false;
                }

                // This block has its alert, so its own timer is cancelled.
                var key = new MetatransactionTimerKey(info.RequestId, alertBlocksInfo.AlertBlockIndex);
                this.timerPerRequestIdAlertBlockId.RemoveItem(key);

                if (allAlertBlocksProcessed)
                {
                    //Alert processing can start
                    this.StopNotProcessedAlertBlocksTimersExcept(info, requestId);

                    info.AlertBlocksCollection.MarkAllAsProcessed();

                    // All blocks are resolved after the response, so the entry is removed.
                    return true;
                }

                //response is already received, the remaining alert blocks wait for their alerts or timeouts
                result.TransactionOverrides.IsMetatransactionResponse = true;

                // The entry stays, and its other blocks keep their timers.
                return false;
            });

            // Logged only when the alert matched an entry and resolved a block.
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
        /// Gets the timeout values for all not-processed alert blocks
        /// </summary>
        /// <param name="metaTransactionInfo">Meta-transaction info</param>
        private List<AlertBlocksTimeoutsInfo> GetTimeoutValuesMs(MetaTransactionInfo metaTransactionInfo)
        {
            // The default from the settings is applied to blocks that carry no timeout of their
            // own, as the Default field logged by the caller shows.
            int defaultTimeoutMs = TransactionSettings.GetMetatransactionTimeoutMs();
            return metaTransactionInfo.AlertBlocksCollection.GetTimeoutPerNotProcessedAlertBlock(defaultTimeoutMs);
        }

        /// <summary>
        /// Execution phase: activates when the timer runs out
        /// </summary>
        /// <param name="timerKey">timer ref with request id and alert block index</param>
        protected void TimerExpiredHandler(MetatransactionTimerKey timerKey)
        {
            // Called by the timer collection with the key of the timer that expired.
            uint requestId = timerKey.RequestId;
            var alertBlockIndex = timerKey.AlertBlockIndex;

            try
            {
                // Only the first block of a request to expire finds the entry. A later expiry for
                // the same request finds nothing, so at most one timeout response is sent per
                // meta-transaction.
                if (this.activeMetaTransactions.TryRemoveByRequestId(requestId, out MetaTransactionInfo metaTransactionInfo))
                {
                    // The expired timer is excluded; the timers of all other unresolved blocks are
                    // stopped.
                    var notProcessedAlerts = this.StopNotProcessedAlertBlocksTimersExcept(metaTransactionInfo, requestId, alertBlockIndex);

                    //Generate an error message if required
                    Log.Debug("Meta-transaction (requestId:{RequestId}): Time out of alert block {AlertBlockIndex}, other not processed blocks: {Join}",
                        requestId,
                        alertBlockIndex,
                        string.Join(", ", notProcessedAlerts));

                    // If building fails, the exception is only logged. The entry is already
                    // removed by then, so nothing is sent for this transaction.
                    var response = this.BuildTimeoutNotificationMessage(metaTransactionInfo, alertBlockIndex);

                    this.sendOutgoingMessage(response);
                }
            }
            catch (Exception e)
            {
                // The catch keeps the timer callback from throwing.
                Log.Error(e, "Meta-transaction (requestId:{RequestId}): failed to process a timeout event", requestId);
            }

            
        }

        /// <summary>
        /// Stops timers for all not-processed alert blocks except the specific alert block index
        /// </summary>
        /// <param name="metaTransactionInfo">Meta-transaction info</param>
        /// <param name="requestId">Meta-transaction request id</param>
        /// <param name="alertBlockIndexToIgnore">Alert block index to ignore, if present, otherwise no alert block index is to be ignored.</param>
        private List<int> StopNotProcessedAlertBlocksTimersExcept(MetaTransactionInfo metaTransactionInfo, uint requestId, int? alertBlockIndexToIgnore = null)
        {
            // Collects the indexes of blocks that are not yet resolved. The caller uses the
            // returned list both to stop timers and for logging.
            var notProcessedAlertBlocks = metaTransactionInfo.AlertBlocksCollection.GeIndexesOfNotProcessedAlertBlocks();

            if (alertBlockIndexToIgnore.HasValue)
            {
                _ = notProcessedAlertBlocks.Remove(alertBlockIndexToIgnore.Value);
            }

            //Kill all other active timers for this transaction
            foreach (var alertBlockIndex in notProcessedAlertBlocks)
            {
                // Removal of a timer that is no longer present is ignored, because the result is
                // discarded.
                _ = this.timerPerRequestIdAlertBlockId.RemoveItem(new(requestId, alertBlockIndex));
            }

            return notProcessedAlertBlocks;
        }

        /// <summary>
        /// Builds a failed action response for a timed-out block. Protocol, device type, profile
        /// and the action started by the block's message are resolved first, and any missing link
        /// throws ArgumentException.
        /// </summary>
        private IncomingManagementServerMessage BuildTimeoutNotificationMessage(MetaTransactionInfo metaTransactionInfo, int alertBlockIndex)
        {
            // The "?" fallback is used only for the lookup and the error text; CreateErrorResponse
            // below receives the raw Protocold value.
            var protocolId = metaTransactionInfo.Info.Protocold ?? "?";
            var deviceProfileApiId = metaTransactionInfo.Info.DeviceProfileApiId ?? "?";
            var deviceProfileId = metaTransactionInfo.Info.DeviceProfileId;

            // The message id of the timed-out block identifies the receive-initiated transaction
            // whose id becomes the action id.
            var messageId = metaTransactionInfo.AlertBlocksCollection.AlertMessageIdByAlertBlockIndex(alertBlockIndex);

            this.metaTransactionHandlerMessageHelper.ResolveMetatransactionRelatedObjects(protocolId,
                deviceProfileApiId,
                deviceProfileId,
                messageId,
                out var protocol,
                out var deviceDefinition,
                out var profile,
                out var transaction);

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
                throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): unrecognized device type:{deviceProfileId}");
            }

            if (transaction == null)
            {
                throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): failed to find action initiated with message:{messageId}");
            }

            var actionId = transaction.id;

            var actionResponse = MessageHelper.CreateErrorResponse(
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
                    
            // The device state stays empty unless operation ids are unused.
            State state = new();

            if (metaTransactionInfo.OperationIdUsageFlag == OperationIdEnum.None)
            {
                // Every unresolved block, including the one that timed out, gets its timeout alert
                // id in the device state. A block with no status-alert-id path makes the build
                // throw.
                foreach (var alertBlock in metaTransactionInfo.AlertBlocksCollection.NotProcessedAlertBlocks)
                {
                    if (alertBlock.JsonPaths.TryGetValue(DataPointSemanticType.StatusAlertId, out var alertIdDataPoint))
                    {
                        _ = state.UpdateState(profile, alertIdDataPoint.SemanticPropertyId, alertBlock.TimeoutAlertId);
                    }
                    else
                    {
                        throw new ArgumentException($"Meta-transaction (requestId:{metaTransactionInfo.RequestId}): path to alert id is not specified");
                    }

                    if (alertBlock.JsonPaths.TryGetValue(DataPointSemanticType.AlertMessage, out var alertDescriptionDataPoint))
                    {
                        _ = state.UpdateState(profile, alertDescriptionDataPoint.SemanticPropertyId, TimeoutMessageDescription);
                    }

                    if (alertBlock.JsonPaths.TryGetValue(DataPointSemanticType.AlertDate, out var alertDateDataPoint))
                    {
                        // DateTime.ToString() with no format argument uses the current culture's
                        // format.
                        _ = state.UpdateState(profile, alertDateDataPoint.SemanticPropertyId, DateTime.UtcNow.ToString());
                    }
                }
            }

            //Fail with time out error code
            actionResponse.BatchTransactionId = metaTransactionInfo.Info.BatchTransactionId;
            actionResponse.ErrorCode = 11;//11 = AlertTimeout, it is from Agent, mt timeout should use the same error code.
            // Besides the error code, the response reports the device as failed and carries the
            // state built above.
            actionResponse.ConnectionStatusEvent = ConnectionStatusEvent.DeviceFailed;
            actionResponse.DeviceState = state;
            actionResponse.Success = false;

            var response = new IncomingManagementServerMessage()
            {
                ActionResponse = actionResponse,
            };

            return response;
        }

        /// <summary>
        /// A lost entry is only logged; nothing is sent for it here.
        /// </summary>
        private void ReportZombieTransactionIfRequired(MetaTransactionInfo zombieMetatransactionInfo)
        {
            if (zombieMetatransactionInfo != null)
            {
                Log.Debug("Meta-transaction (requestId:{RequestId} opid:{OperationId}): is lost, time out is expected",
                    zombieMetatransactionInfo.RequestId,
                    zombieMetatransactionInfo.OperationId ?? "");
            }
        }
    }
}
