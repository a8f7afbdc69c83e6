using Serilog;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.Exceptions;
using Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Messages;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.TransactionEngine.Transactions {
    /// <summary>
    /// Handles the lifecycle of transactions in TE
    /// </summary>
    internal sealed class TransactionHandler
    {
        #region Fields and Constructor

        /// <summary>
        /// The logger takes its context from the declaring type, found by reflection when the class
        /// is set up.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // singleton
        private static readonly TransactionHandler Handler = new TransactionHandler();

        private readonly MetaTransactionHandler metaTransactionHandler;

        /// <summary>
        /// Keyed by device internal id. Entries are only removed by the two Clean methods below.
        /// </summary>
        internal ConcurrentDictionary<string, (string protocolManagedId, string protocolId, string protocolInstanceId, string protocolAdapterInternalId)> NewDeviceInternalInfoMapping { get; } = new();
            
        // Transactions that are currently being processed
        private readonly ConcurrentDictionary<(string protocolAdapterId, string protocolManagedId, string protocolInstanceId, string deviceId, uint requestId), ActiveTransactionInfo> activeRequests = new();

        private readonly TSConnection msConnection = TSConnection.GetInstance();

        /// <summary>
        /// Class constructor.
        /// </summary>
        private TransactionHandler()
        {
            metaTransactionHandler = new MetaTransactionHandler(msConnection.Send);
        }

        #endregion Fields and Constructor

        #region Properties

        /// <summary>
        /// Singleton instance
        /// </summary>
        internal static TransactionHandler Instance
        {
            get { return Handler; }
        }

        #endregion Properties

        #region Methods
        
        /// <summary>
        /// Removes a transaction from the tracked "active" requests
        /// This should be called once a transaction is complete, or expired
        /// </summary>
        /// <param name="info"></param>
        internal void ExpireTransaction(TransactionInfo info)
        {
            // The key has to be built in the same field order as in StartTransaction, or the entry
            // will not be found. Removing a missing key does nothing.
            activeRequests.TryRemove((info.ProtocolAdapterId, info.Protocold, info.ProtocolInstanceId, info.DeviceId, info.RequestId), out _);
        }

        /// <summary>
        /// Cleans up the TE cache regarding devices related to the given Cluster PA
        /// </summary>
        /// <param name="clusterPaInternalIds"></param>
        internal void CleanClusterPARelatedCache(IEnumerable<string> clusterPaInternalIds)
        {
            // A null or empty list returns before anything is logged. The ids are enumerated more
            // than once here, so a lazy sequence gets evaluated several times.
            if (clusterPaInternalIds == null || !clusterPaInternalIds.Any())
            {
                return;
            } 
            
            // Matching keys are collected into a list first, so removals happen after the
            // dictionary scan instead of during it.
            var deviceInternalIds = NewDeviceInternalInfoMapping
                .Where(x => clusterPaInternalIds.Contains(x.Value.protocolAdapterInternalId))
                .Select(x => x.Key)
                .ToList();
            
            Log.Information("Cleaning cached device info in the TE cache for cluster protocol adapters {Join}; affecting {Count} devices", string.Join(", ", clusterPaInternalIds), deviceInternalIds.Count);

            foreach (var deviceInternalId in deviceInternalIds)
            {
                NewDeviceInternalInfoMapping.TryRemove(deviceInternalId, out _);
            }
        }
        
        /// <summary>
        /// Cleans up the TE cache regarding the given devices
        /// </summary>
        /// <param name="deviceInternalIds"></param>
        internal void CleanDevicesRelatedCache(IEnumerable<string> deviceInternalIds)
        {
            // A null or empty list returns without logging. Removing ids that are not present does
            // nothing.
            if (deviceInternalIds == null || !deviceInternalIds.Any())
            {
                return;
            } 
            
            Log.Information("Cleaning cached device info in the TE cache for {Count} devices", deviceInternalIds.Count());

            foreach (var deviceInternalId in deviceInternalIds)
            {
                NewDeviceInternalInfoMapping.TryRemove(deviceInternalId, out _);
            }
        }

        /// <summary>
        /// Checks if the incoming message corresponds to a running transaction. If something is found, handle the message.
        /// If nothing is found, then the message is treated as unexpected and is dropped.
        /// </summary>
        /// <param name="msg">The incoming message from PA</param>
        /// <param name="transactionOverrides">Overridden properties for current transaction</param>
        /// <returns>True if the message is routed to a transaction, false otherwise</returns>
        internal bool TryProcessIncomingMessage(BasePAMessage msg, out TransactionOverrides transactionOverrides)
        {
            transactionOverrides = null;

            // Alerts are checked first. Only messages classed as non-alerts are routed to an
            // active transaction.
            var metaResult = metaTransactionHandler.TryProcessPaIncomingMessage(msg);
            switch (metaResult.Status)
            {
                case AlertProcessingStatus.ExpectedAlert:
                    transactionOverrides = metaResult.TransactionOverrides;
                    // Returning false to avoid early exit and restart of current transaction.
                    return false;
                case AlertProcessingStatus.UnknownAlert:
                    // Require more information to process the alert, hence return false here.
                    return false;
                case AlertProcessingStatus.NotAlert:
                default:
                    var transactionKey = (msg.ProtocolAdapterId, msg.ProtocolId, msg.ProtocolInstanceId, msg.DeviceId, msg.RequestId);

                    if (activeRequests.TryGetValue(transactionKey, out var activeTransaction))
                    {
                        // we found a match, send message to transaction for processing
                        if (activeTransaction.IsComposite)
                        {
                            activeTransaction.CompositeTransaction.ProcessIncomingMessage(msg);
                        }
                        else
                        {
                            activeTransaction.Transaction.IncomingMessage(msg);
                        }

                        // we found a match, send message to transaction for processing
                        return true;
                    }

                    // Fallback lookup for transactions registered without an instance id, that is,
                    // with a null ProtocolInstanceId in the key. The exact key is always tried
                    // first.
                    var transactionKeyNoInstanceId = (msg.ProtocolAdapterId, msg.ProtocolId, (string) null, msg.DeviceId, msg.RequestId);

                    if (activeRequests.TryGetValue(transactionKeyNoInstanceId, out activeTransaction))
                    {
                        // we found a match, send message to transaction for processing
                        if (activeTransaction.IsComposite)
                        {
                            activeTransaction.CompositeTransaction.ProcessIncomingMessage(msg);
                        }
                        else
                        {
                            activeTransaction.Transaction.IncomingMessage(msg);
                        }

                        // we found a match, send message to transaction for processing
                        return true;
                    }

                    // An unmatched message is logged and dropped, and the result is false.
                    Log.Error("Unexpected response message: {S}", msg?.ToString());

                    return false;
            }
        }

        /// <summary>
        /// This function fetches the transaction defintion (and it's associated block item definition tree) when the message transaction directs 
        /// TE to build and commence a transaction. This function is called by the managed thread that processes incoming messages from PA or MS
        /// The newly created transaction commences processing in its own thread. 
        /// </summary>
        /// <param name="info"></param>
        /// <param name="transaction"></param>
        /// <param name="protocol"></param>
        /// <param name="action"></param>
        /// <param name="errorCode"></param>
        /// <param name="profile"></param>
        /// <param name="msg"></param>
        /// <param name="transactionOverrides"></param>
        /// <returns></returns>
        internal bool StartTransaction(TransactionInfo info,
            ProtocolDefinitions.Parser.Transaction transaction,
            ProtocolDefinitions.Loader.Protocol protocol,
            Action action,
            out ErrorCodes errorCode,
            Dictionary<string, ProtocolDefinitions.Models.Profile.ProfileProperty> profile = null,
            BasePAMessage msg = null,
            TransactionOverrides transactionOverrides = null)
        {
            errorCode = ErrorCodes.ProcessingSuccess;
            // check the request id's to ensure no re-entrancy, two transactions cannot have the same request id in the middle of execution
            var activeRequestsKey = (info.ProtocolAdapterId, info.Protocold, info.ProtocolInstanceId, info.DeviceId, info.RequestId);
            // There is a gap between this check and TryAdd in the start methods. If two starts
            // with the same key run at once, both can pass this check, and then only the first
            // TryAdd registers.
            if (activeRequests.ContainsKey(activeRequestsKey))
            {
                // A transaction with this request Id is already in progress - drop the instruction to start transaction
                Log.Warning("Request is already in progress ... ignoring command");
                errorCode = ErrorCodes.TransactionRequestIdInUse;
                return false;
            }

            // Actions that carry the ActionDisconnectedDevice flag are refused before any
            // transaction is created.
            if (info.ActionTrackingInfo.ActionTrackingFlag.HasFlag(ActionTrackingFlag.DisconnectedDevices))
            {
                errorCode = ErrorCodes.DisconnectedDeviceActionsNotSupported;
                Log.Debug("Transaction is for disconnected devices, dropping transaction");
                return false;
            }

            if (IsComposite(info, action, out var compositeTransactionToStart))
            {
                return StartCompositeTransaction(compositeTransactionToStart, activeRequestsKey, info, transaction, protocol, action, out errorCode, profile);
            }

            return StartRegularTransaction(activeRequestsKey, info, transaction, protocol, action, out errorCode, profile, msg, transactionOverrides);
        }

        /// <summary>
        /// The transaction is composite only when this adapter is a cluster Master and the action
        /// can be addressed to a cluster PA. With a null action, the result is always false.
        /// </summary>
        private bool IsComposite(TransactionInfo info, Action action, out CompositeTransactionBase compositeTransactionToStart)
        {
            var isComposite = TEAvailableMSServices.PAClusterManager.GetProtocolAdapterClusterRole(info.ProtocolAdapterId);

            if (action != null)
            {
                switch (isComposite)
                {
                    case ProtocolAdapterClusterRole.NotClustered:
                        // ignore
                        break;
                    case ProtocolAdapterClusterRole.Cluster:
                        
                        if (TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(action.Id))
                        {
                            compositeTransactionToStart = new CompositeTransactionBase();
                            return true;
                        }

                        break;
                    case ProtocolAdapterClusterRole.ClusterMember:
                        
                        if (TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(action.Id))
                        {
                            // A cluster member cannot run a cluster-addressable action directly,
                            // so this throws instead of returning an error code.
                            throw new Exception("impossible to send action '" + action.Id + "' to ProtocolAdapterClusterRole.ClusterMember");
                        }

                        break;
                }
            }

            compositeTransactionToStart = null;
            return false;
        }

        private bool StartRegularTransaction((string protocolAdapterId, string protocolId, string protocolInstanceId, string deviceId, uint requestId) key, TransactionInfo info,
                                             ProtocolDefinitions.Parser.Transaction transaction,
                                             ProtocolDefinitions.Loader.Protocol protocol,
                                             Action action,
                                             out ErrorCodes errorCode,
                                             Dictionary<string, ProtocolDefinitions.Models.Profile.ProfileProperty> profile = null,
                                             BasePAMessage msg = null,
                                             TransactionOverrides transactionOverrides = null)
        {
            errorCode = ErrorCodes.ProcessingSuccess;

            var metaTransactionRequired = metaTransactionHandler.CheckIsMetaTransaction(action, transaction);

            // Meta transactions send their results back to the meta handler rather than straight
            // to the management server connection.
            var transactionResponseAction = metaTransactionRequired
                ? metaTransactionHandler.ProcessUnderlyingTransactionResult
                : (Action<IncomingManagementServerMessage>)msConnection.Send;

            // If registration fails, nothing has been added to activeRequests yet, and errorCode
            // holds the reason for the failure.
            if (metaTransactionRequired && !metaTransactionHandler.RegisterMetaTransaction(info, action, transaction, msg, ref errorCode))
            {
                return false;
            }

            var newTransaction = new Transaction(protocol, action, info, transaction, ExpireTransaction, transactionResponseAction, profile, transactionOverrides);
            var activeTransaction = new ActiveTransactionInfo(newTransaction);

            // The transaction is registered before Start, so incoming messages can be routed to it
            // as soon as it runs. The TryAdd result is not checked.
            activeRequests.TryAdd(key, activeTransaction);

            newTransaction.Start();

            // For receive-initiated transactions, the triggering message is passed in after Start
            // so the FSM has already left Init.
            if (transaction.IsReceiveInitiated && msg != null)
            {
                newTransaction.IncomingMessage(msg);
            }

            return true;
        }

        private bool StartCompositeTransaction(CompositeTransactionBase compositeTransactionToStart,
                                               (string protocolAdapterId, string protocolId, string protocolInstanceId, string deviceId, uint requestId) compositeTrKey, TransactionInfo info,
                                               ProtocolDefinitions.Parser.Transaction transaction,
                                               ProtocolDefinitions.Loader.Protocol protocol,
                                               Action action,
                                               out ErrorCodes errorCode,
                                               Dictionary<string, ProtocolDefinitions.Models.Profile.ProfileProperty> profile = null)
        {
            errorCode = ErrorCodes.ProcessingSuccess;
            compositeTransactionToStart.Initialize(protocol, action, info, transaction, ExpireTransaction, msConnection.Send, profile, TEAvailableMSServices.PAClusterManager);
            var newTransactions = compositeTransactionToStart.StartCompositeTransaction();
            // The composite entry and each child are registered under their own keys, so replies
            // reach the child directly. If no children are produced, nothing is registered and the
            // result is still true.
            if (newTransactions.Any())
            {
                var activeCompositeTransaction = new ActiveTransactionInfo(compositeTransactionToStart);
                activeRequests.TryAdd(compositeTrKey, activeCompositeTransaction);
                foreach (var transactionTuple in newTransactions)
                {
                    var newInfo = transactionTuple.Item1;
                    var newTransaction = transactionTuple.Item2;
                    var newKey = (newInfo.ProtocolAdapterId, newInfo.Protocold, newInfo.ProtocolInstanceId, newInfo.DeviceId, newInfo.RequestId);
                    activeRequests.TryAdd(newKey, new ActiveTransactionInfo(newTransaction));
                    newTransaction.Start();
                }
            }

            return true;
        }
        #endregion Methods
    }
}
