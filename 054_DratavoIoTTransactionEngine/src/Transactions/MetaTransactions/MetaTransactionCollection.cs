/*
 * Keeps a registry of meta-transactions waiting for device alerts, indexed by request id and, per
 * device, by expected message id, exclusive alert id and operation id. TryRegisterMetaTransaction
 * fills all of these indexes. TryGetAndRemoveByRequestId reconciles the operation id in a device
 * response, and TryUpdateAndRemoveByPaMessage routes an incoming alert message to its transaction.
 * Both hand the transaction to a caller-supplied handler while holding the write lock and remove
 * it when the handler returns true. One ReaderWriterLockSlim guards all state, and it does not
 * allow recursion, so a handler that re-enters this collection gets a lock exception.
 */
using BlushingPenguin.JsonPath;
using Serilog;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine.Parser;
using Dratavo.IoT.TransactionEngine.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    internal class MetaTransactionCollection
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A transaction counts as active exactly while it has an entry here; other paths check
        /// this index before invoking handlers.
        /// </summary>
        private Dictionary<uint, MetaTransactionInfo> activeTransactionsByRequestId;
        /// <summary>
        /// The per-device entry is created on a device's first registration and dropped, with all
        /// its indexes, when its active count falls to zero.
        /// </summary>
        private Dictionary<string, PerDeviceInfo> deviceActiveTransactions;
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public MetaTransactionCollection()
        {
            activeTransactionsByRequestId = new Dictionary<uint, MetaTransactionInfo>();
            deviceActiveTransactions = new Dictionary<string, PerDeviceInfo>();
        }

        /// <summary>
        /// Checks run in order: exclusive alert id conflict, then duplicate request id. zombieInfo
        /// returns a transaction that already held the same operation id on this device; the new
        /// transaction takes that mapping over.
        /// </summary>
        public bool TryRegisterMetaTransaction(MetaTransactionInfo info, out MetaTransactionInfo zombieInfo)
        {
            locker.EnterWriteLock();
            zombieInfo = null;
            try
            {
                var alertIds = info.AlertBlocksCollection.ExclusiveAlertIds;
                // Exclusive alert ids must be unique per device, since an alert carrying such an
                // id is routed by it alone.
                var existingTransaction = GetInfoByAlertIds(info.DeviceId, alertIds);
                if (existingTransaction != null)
                {
                    Log.Error("Meta-transaction (requestId:{InfoRequestId}): at least one alert id is already used by a different meta-transaction (alert IDs: {Join})",
                              info.RequestId, string.Join(", ", alertIds));
                    return false;
                }

                if (activeTransactionsByRequestId.ContainsKey(info.RequestId))
                {
                    Log.Error("Meta-transaction (requestId:{InfoRequestId}): request id is already registered to wait", info.RequestId);
                    return false;
                }

                // From here on the transaction is stored; a later return false removes it again, an
                // exception still leaves it registered and the device count incremented.
                activeTransactionsByRequestId[info.RequestId] = info;
                var perDeviceInfo = deviceActiveTransactions.GetOrAdd(info.DeviceId, _ => new PerDeviceInfo());
                perDeviceInfo.ActiveTransactionsCount += 1;

                // Each block maps its expected message id to how its alerts are read. A later
                // block or transaction on the same device with the same message id overwrites the
                // earlier entry.
                foreach (var alertBlock in info.AlertBlocksCollection.AlertBlocks)
                {
                    var messageIdInfo = new MessageIdInfo();

                    var operationIdSource = alertBlock.OperationIdSource;
                    messageIdInfo.OperationIdSource = alertBlock.OperationIdSource;

                    // Blocks without an operation id source can be matched only through the alert
                    // id read by this path, so registration fails without it; blocks with an
                    // operation id source are matched by operation id and may omit it.
                    if (alertBlock.JsonPaths != null && alertBlock.JsonPaths.TryGetValue(DataPointSemanticType.AlertId, out var alertIdJsonPath)
                        && alertIdJsonPath != null && !string.IsNullOrEmpty(alertIdJsonPath.JsonPath))
                    {
                        messageIdInfo.AlertIdJsonPathInfo = alertIdJsonPath;
                    }
                    else if (operationIdSource == OperationIdEnum.None)
                    {
                        Log.Error("Meta-transaction (requestId:{InfoRequestId}): there is no information about json path to alert id (action name = {InfoActionName})", info.RequestId, info.ActionName);
                        TryRemoveByRequestIdInternal(info.RequestId, out _);
                        return false;
                    }

                    if (alertBlock.JsonPaths != null && alertBlock.JsonPaths.TryGetValue(DataPointSemanticType.AlertDescription, out var alertDescriptionJsonPath)
                        && alertDescriptionJsonPath != null && !string.IsNullOrEmpty(alertDescriptionJsonPath.JsonPath))
                    {
                        messageIdInfo.AlertDescriptionJsonPathInfo = alertDescriptionJsonPath;
                    }
                    else if (operationIdSource == OperationIdEnum.None)
                    {
                        Log.Warning("Meta-transaction (requestId:{InfoRequestId}): there is no information about json path to alert description (action name = {InfoActionName})", info.RequestId, info.ActionName);
                    }

                    perDeviceInfo.MessageIdToMessageInfo[alertBlock.ExpectedMessageId] = messageIdInfo;
                }

                // Plain overwrite is enough here because the conflict check above already rejected
                // overlapping ids.
                foreach (var id in alertIds)
                {
                    perDeviceInfo.ExclusiveAlertIdToInfo[id] = info;
                }

                var operationId = info.OperationId;
                if (!string.IsNullOrEmpty(operationId))
                {
                    // The collision is checked before the overwrite so that the previous owner of
                    // the operation id can be reported to the caller.
                    zombieInfo = CheckOperationIdCollision(info.RequestId, perDeviceInfo, operationId);
                    perDeviceInfo.OperationIdToInfo[operationId] = info;
                }
                else if (info.OperationIdUsageFlag == OperationIdEnum.Input)
                {
                    Log.Error("Meta-transaction (requestId:{InfoRequestId} opId:{OperationId}): operation id is not specified, but it must be present)",
                              info.RequestId, operationId ?? "");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Meta-transaction (requestId:{InfoRequestId}): failed to register transaction ({InfoActionName})", info.RequestId, info.ActionName ?? "?");
                return false;
            }
            finally
            {
                locker.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Returns true in every case; whether the request id was found shows only in whether the
        /// handler was invoked, with the transaction and any displaced owner of its operation id.
        /// </summary>
        public bool TryGetAndRemoveByRequestId(uint requestId, string deviceId, string responseOperationId, Func<MetaTransactionInfo, MetaTransactionInfo, bool> getAndRemoveHandler)
        {
            // A null response id becomes "" so that the comparisons and dictionary keys below need
            // no null handling.
            responseOperationId = responseOperationId ?? "";
            locker.EnterWriteLock();
            try
            {
                if (activeTransactionsByRequestId.TryGetValue(requestId, out var transactionInfo))
                {
                    MetaTransactionInfo zombie = null;
                    var opIdUseFlag = transactionInfo.OperationIdUsageFlag;
                    var opIdIsOverridden = false;
                    switch (opIdUseFlag)
                    {
                        case OperationIdEnum.None:
                            // not used
                            break;
                        // With Output the device chooses the operation id, so any non-empty value
                        // in the response is adopted.
                        case OperationIdEnum.Output:
                            // operation id must not be empty
                            if (string.IsNullOrEmpty(responseOperationId))
                            {
                                Log.Error("Meta-transaction (requestId:{RequestId} opId:): operation id is not provided inside the response from device {DeviceId} but it is expected", requestId, deviceId);
                            }
                            else
                            {
                                opIdIsOverridden = true;
                            }
                            break;
                        case OperationIdEnum.Input:
                            // may be overridden by the response
                            var validDevice = deviceActiveTransactions.TryGetValue(deviceId, out var perDeviceInfo);
                            if (!validDevice)
                            {
                                Log.Error("Meta-transaction (requestId:{RequestId} opId:{ValueOperationId}): unknown device id ({DeviceId})",
                                          requestId, transactionInfo.OperationId ?? "", deviceId);
                            }

                            // Input case: for example, registered "A" and response "B" removes the
                            // mapping for "A" and later maps "B" to this transaction.
                            if (responseOperationId != transactionInfo.OperationId)
                            {
                                Log.Warning("Meta-transaction (requestId:{RequestId} opId:{ValueOperationId}): operation id is overridden to {ResponseOperationId} by the response from device {DeviceId}",
                                            requestId, transactionInfo.OperationId ?? "", responseOperationId, deviceId);
                                if (validDevice && transactionInfo.OperationId != null)
                                {
                                    perDeviceInfo.OperationIdToInfo.Remove(transactionInfo.OperationId);
                                }
                                opIdIsOverridden = true;
                            }
                            else if (validDevice && !perDeviceInfo.OperationIdToInfo.ContainsKey(responseOperationId))
                            {
                                Log.Error("Meta-transaction (requestId:{RequestId} opId:{ValueOperationId}): unknown operation id ({ResponseOperationId}) inside the response from device {DeviceId}",
                                          requestId, transactionInfo.OperationId ?? "", responseOperationId, deviceId);
                            }
                            break;
                    }

                    // The new id is stored on the transaction and mapped on the device; a
                    // different transaction already mapped to it is returned to the handler as the
                    // zombie.
                    if (opIdIsOverridden)
                    {
                        transactionInfo.OperationId = responseOperationId;
                        if (deviceActiveTransactions.TryGetValue(deviceId, out var deviceInfo))
                        {
                            zombie = CheckOperationIdCollision(transactionInfo.RequestId, deviceInfo, responseOperationId);
                            deviceInfo.OperationIdToInfo[responseOperationId] = transactionInfo;
                        }
                    }

                    // The handler decides whether the transaction is finished; true removes it
                    // from every index.
                    if (getAndRemoveHandler.Invoke(transactionInfo, zombie))
                    {
                        TryRemoveByRequestIdInternal(transactionInfo.RequestId, out _);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Meta-transaction (requestId:{RequestId} opId:{ResponseOperationId}): failed to find transaction (and remove it) by requestId", requestId, responseOperationId ?? "");
            }
            finally
            {
                locker.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Locking wrapper around the internal removal; an exception is logged and reported as not
        /// found.
        /// </summary>
        public bool TryRemoveByRequestId(uint requestId, out MetaTransactionInfo info)
        {
            locker.EnterWriteLock();
            try
            {
                return TryRemoveByRequestIdInternal(requestId, out info);
            }
            catch (Exception e)
            {
                Log.Error(e, "Meta-transaction (requestId:{RequestId}): Failed to find transaction by requestId", requestId);
                info = null;
                return false;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Runs in two phases: under the read lock it resolves the transaction, alert id and alert
        /// text; under the write lock it invokes the handler. The lock is released in between, so
        /// the transaction may have been removed meanwhile, which the request id check in the
        /// second phase catches.
        /// </summary>
        public void TryUpdateAndRemoveByPaMessage(BasePAMessage msg, Func<string, MetaTransactionInfo, string, bool> updateAndRemoveHandler)
        {
            MetaTransactionInfo mtInfo;
            string incomingAlertId;
            string alertText = null;

            locker.EnterReadLock();
            try
            {
                var perDeviceInfo = deviceActiveTransactions.TryGetValue(msg.DeviceId, out var perDeviceInfoValue) ? perDeviceInfoValue : null;
                if (perDeviceInfo == null)
                {
                    return;
                }

                var messageIdInfo = perDeviceInfo.MessageIdToMessageInfo.TryGetValue(msg.MessageId, out var messageIdInfoValue) ? messageIdInfoValue : null;
                if (messageIdInfo == null)
                {
                    return;
                }

                // Blocks with an operation id source find their transaction by the message's
                // operation id. The alert id comes from OperationResult and falls back to the
                // alert id JSON path when that is blank.
                if (messageIdInfo.OperationIdSource != OperationIdEnum.None)
                {
                    if (msg.OperationId == null || !perDeviceInfo.OperationIdToInfo.TryGetValue(msg.OperationId, out mtInfo))
                    {
                        Log.Debug("Meta-transaction (requestId:{MsgRequestId} opid:{MsgOperationId}): unrecognized alert ({MsgMessageId}) for device {MsgDeviceId})",
                                  msg.RequestId, msg.OperationId ?? "", msg.MessageId, msg.DeviceId);
                        return;
                    }

                    incomingAlertId = msg.OperationResult;
                    if (string.IsNullOrWhiteSpace(incomingAlertId))
                    {
                        incomingAlertId = GetValueByJsonPath(msg, messageIdInfo.AlertIdJsonPathInfo?.JsonPath);
                    }
                }
                else
                {
                    // The path is present here because registration rejects blocks without an
                    // operation id source that lack an alert id path. The transaction is then
                    // found by that alert id among the device's exclusive ids.
                    incomingAlertId = GetValueByJsonPath(msg, messageIdInfo.AlertIdJsonPathInfo.JsonPath);
                    if (string.IsNullOrEmpty(incomingAlertId) || !perDeviceInfo.ExclusiveAlertIdToInfo.TryGetValue(incomingAlertId, out mtInfo))
                    {
                        Log.Debug("Meta-transaction (requestId:{MsgRequestId} opid:{MsgOperationId}): unrecognized alert ({MsgMessageId}, alertId: {AlertId}) for device {MsgDeviceId})",
                                  msg.RequestId, msg.OperationId ?? "", msg.MessageId, incomingAlertId ?? "", msg.DeviceId);
                        return;
                    }
                }

                if (messageIdInfo.AlertDescriptionJsonPathInfo != null)
                {
                    alertText = GetValueByJsonPath(msg, messageIdInfo.AlertDescriptionJsonPathInfo.JsonPath);
                }

                // A non-blank ErrorId replaces any description read through the JSON path.
                if (!string.IsNullOrWhiteSpace(msg.ErrorId))
                {
                    alertText = msg.ErrorId;
                }
            }
            finally
            {
                locker.ExitReadLock();
            }

            locker.EnterWriteLock();
            try
            {
                // validate that we can find this meta-transaction
                if (activeTransactionsByRequestId.ContainsKey(mtInfo.RequestId))
                {
                    // Every path that reaches this point has assigned mtInfo, because each failed
                    // lookup returned earlier.
                    if (updateAndRemoveHandler.Invoke(incomingAlertId, mtInfo, alertText))
                    {
                        TryRemoveByRequestIdInternal(mtInfo.RequestId, out _);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Meta-transaction (requestId:{MsgRequestId}): failed to process an alert message ({MsgMessageId}, {MsgDeviceId})", msg?.RequestId ?? 0, msg.MessageId ?? "?", msg.DeviceId ?? "?");
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the owner of the first id in alertIds that is already registered for the device,
        /// or null when the device is unknown or no id matches.
        /// </summary>
        private MetaTransactionInfo GetInfoByAlertIds(string deviceId, IEnumerable<string> alertIds)
        {
            if (deviceActiveTransactions.TryGetValue(deviceId, out var deviceInfo))
            {
                foreach (var alertId in alertIds)
                {
                    if (deviceInfo.ExclusiveAlertIdToInfo.TryGetValue(alertId, out var result))
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The caller must hold the write lock. When the device's count reaches zero, its whole
        /// entry and all its indexes go at once. Otherwise only this transaction's exclusive ids
        /// are removed, and its operation id only if it still maps to this transaction, so an id
        /// taken over by a newer transaction stays. Message id entries are kept until the device
        /// entry is dropped.
        /// </summary>
        private bool TryRemoveByRequestIdInternal(uint requestId, out MetaTransactionInfo transactionInfo)
        {
            if (activeTransactionsByRequestId.Remove(requestId, out transactionInfo))
            {
                var deviceId = transactionInfo.Info.DeviceId;
                if (deviceActiveTransactions.TryGetValue(deviceId, out var perDeviceInfo))
                {
                    perDeviceInfo.ActiveTransactionsCount -= 1;

                    // remove corresponding records from the device info
                    if (perDeviceInfo.ActiveTransactionsCount <= 0)
                    {
                        deviceActiveTransactions.Remove(deviceId);
                    }
                    else
                    {
                        foreach (var id in transactionInfo.AlertBlocksCollection.ExclusiveAlertIds)
                        {
                            perDeviceInfo.ExclusiveAlertIdToInfo.Remove(id);
                        }

                        if (!string.IsNullOrWhiteSpace(transactionInfo.OperationId)
                            && perDeviceInfo.OperationIdToInfo.TryGetValue(transactionInfo.OperationId, out var opIdOwner)
                            && opIdOwner == transactionInfo)
                        {
                            perDeviceInfo.OperationIdToInfo.Remove(transactionInfo.OperationId);
                        }
                    }
                }
                else
                {
                    Log.Warning("Meta-transaction (requestId:{RequestId}): failed to remove meta-transaction information by request id {U}, there is no such element", requestId, requestId);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string, never null, for an empty path, a null message, a missing token
        /// or any evaluation error; SelectToken is called with errorWhenNoMatch false so no match
        /// is not an error.
        /// </summary>
        private string GetValueByJsonPath(BasePAMessage msg, string jsonPath)
        {
            if (string.IsNullOrEmpty(jsonPath) || msg == null)
            {
                return string.Empty;
            }

            try
            {
                return msg.Data?.SelectToken(jsonPath, false)?.GetValue<string>() ?? string.Empty;
            }
            catch
            {
                Log.Error("Meta-transaction: failed to check the json path {JsonPath} for the message {MsgMessageId}", jsonPath, msg.MessageId);
                return string.Empty;
            }
        }

        /// <summary>
        /// Only looks up and logs; returns the transaction currently holding the operation id, or
        /// null, and leaves the caller to overwrite the mapping.
        /// </summary>
        private MetaTransactionInfo CheckOperationIdCollision(uint requestId, PerDeviceInfo perDeviceInfo, string operationId)
        {
            if (perDeviceInfo.OperationIdToInfo.TryGetValue(operationId, out var anotherInfo))
            {
                Log.Error("Meta-transaction (requestId:{RequestId} opId:{OperationId}): operation id is already specified for (requestId:{ZombieInfoRequestId} deviceId: {ZombieInfoDeviceId})",
                          requestId, operationId ?? "", anotherInfo.RequestId, anotherInfo.DeviceId);
            }

            return anotherInfo;
        }

        /// <summary>
        /// Indexes for one device; ActiveTransactionsCount decides when the entry is discarded.
        /// </summary>
        private class PerDeviceInfo
        {
            public Dictionary<string, MessageIdInfo> MessageIdToMessageInfo { get; } = new Dictionary<string, MessageIdInfo>();
            public Dictionary<string, MetaTransactionInfo> ExclusiveAlertIdToInfo { get; } = new Dictionary<string, MetaTransactionInfo>();
            public Dictionary<string, MetaTransactionInfo> OperationIdToInfo { get; } = new Dictionary<string, MetaTransactionInfo>();
            public int ActiveTransactionsCount { get; set; }
        }

        /// <summary>
        /// Describes how to read alerts that arrive with a given message id: where the alert id and
        /// description sit, and whether matching goes by operation id.
        /// </summary>
        private class MessageIdInfo
        {
            public OperationIdEnum OperationIdSource { get; set; }
            public AlertBlockPathInfo AlertIdJsonPathInfo { get; set; }
            public AlertBlockPathInfo AlertDescriptionJsonPathInfo { get; set; }
        }
    }
}
