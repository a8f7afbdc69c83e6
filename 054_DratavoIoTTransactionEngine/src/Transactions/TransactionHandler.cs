/*
 * Connects incoming protocol adapter messages with running transactions through one shared
 * instance. StartTransaction rejects duplicate keys and disconnection actions. It then starts
 * either a composite transaction for a cluster primary or a regular one, registering each in
 * activeRequests under a five-part key before starting it. TryProcessIncomingMessage lets the meta
 * transaction handler claim alerts first. Otherwise it forwards the message to the transaction
 * found under its key, falling back to the key without a protocol instance id. Transactions remove
 * their entries through ExpireTransaction, and results go either to msConnection.Send or through
 * the meta transaction handler.
 */
namespace Dratavo.IoT.TransactionEngine.Transactions
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Serilog;
    using Dratavo.IoT.Common.Clusterization;
    using Dratavo.IoT.ProtocolDefinitions.Loader;
    using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
    using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
    using Dratavo.IoT.TransactionEngine.Communication;
    using Dratavo.IoT.TransactionEngine.Connections;
    using Dratavo.IoT.TransactionEngine.Messages;
    using Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions;
    using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

    internal sealed class TransactionHandler
    {
        private static readonly ILogger Log
            = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created once when the type initializes. It is declared after Log, and static
        /// initializers run in textual order, so Log already exists when the constructor runs. The
        /// private constructor leaves Instance as the only access, so activeRequests and the device
        /// cache are shared by all callers.
        /// </summary>
        private static readonly TransactionHandler Handler = new TransactionHandler();

        private readonly MetaTransactionHandler metaTransactionHandler;

        /// <summary>
        /// Cache from a device key to four strings. CleanClusterPARelatedCache matches the fourth
        /// string against cluster protocol adapter ids, while CleanDevicesRelatedCache removes
        /// entries by key.
        /// </summary>
        internal ConcurrentDictionary<string, (string, string, string, string)> NewDeviceInternalInfoMapping { get; } = new ConcurrentDictionary<string, (string, string, string, string)>();

        /// <summary>
        /// Running transactions keyed by protocol adapter id, protocol id, protocol instance id,
        /// device id and request id. The instance id may be null, which TryProcessIncomingMessage
        /// uses as a fallback key. A composite parent and each of its sub-transactions get separate
        /// entries.
        /// </summary>
        private readonly ConcurrentDictionary<(string, string?, string?, string, uint), ActiveTransactionInfo> activeRequests
            = new ConcurrentDictionary<(string, string?, string?, string, uint), ActiveTransactionInfo>();

        private readonly TSConnection msConnection = TSConnection.GetInstance();

        private TransactionHandler()
        {
            // Messages produced by the meta transaction handler are sent straight over
            // msConnection. Field initializers run before this constructor body, so msConnection
            // is already set when the callback is captured.
            this.metaTransactionHandler = new MetaTransactionHandler((incomingManagementServerMessage) =>
            {
                msConnection.Send(incomingManagementServerMessage);
            });
        }

        internal static TransactionHandler Instance => Handler;

        /// <summary>
        /// Passed as the expiry callback to the regular and composite transactions started here. It
        /// rebuilds the same five-part key from info, and TryRemove ignores a key that is already
        /// gone.
        /// </summary>
        internal void ExpireTransaction(TransactionInfo info)
        {
            this.activeRequests.TryRemove((info.ProtocolAdapterId, info.Protocold, info.ProtocolInstanceId, info.DeviceId, info.RequestId), out _);
        }

        internal void CleanClusterPARelatedCache(IEnumerable<string> clusterPaInternalIds)
        {
            // The id sequence is enumerated again by Any, by Contains for every cache entry and by
            // string.Join, so it must yield the same items each time.
            if (clusterPaInternalIds == null || !clusterPaInternalIds.Any())
            {
                return;
            }

            // Keys are collected into a list first so the log can report the affected count before
            // any removal. For ids A and B, only entries whose fourth value is A or B are picked.
            List<string> devicesToClean = this.NewDeviceInternalInfoMapping
                .Where(x => clusterPaInternalIds.Contains(x.Value.Item4))
                .Select(x => x.Key).ToList();

            Log.Information(
                "Cleaning cached device info in the TE cache for cluster protocol adapters {Join}; affecting {Count} devices",
                string.Join(", ", clusterPaInternalIds), devicesToClean.Count);

            foreach (string deviceKey in devicesToClean)
            {
                this.NewDeviceInternalInfoMapping.TryRemove(deviceKey, out _);
            }
        }

        internal void CleanDevicesRelatedCache(IEnumerable<string> deviceInternalIds)
        {
            if (deviceInternalIds == null || !deviceInternalIds.Any())
            {
                return;
            }

            // Count() enumerates the ids a second time, and TryRemove skips keys that are not in
            // the cache.
            Log.Information("Cleaning cached device info in the TE cache for {Count} devices", deviceInternalIds.Count());

            foreach (var deviceKey in deviceInternalIds)
            {
                this.NewDeviceInternalInfoMapping.TryRemove(deviceKey, out _);
            }
        }

        /// <summary>
        /// Process the incoming message using the meta transaction logic.
        /// If not meta transaction related, try to identify its corresponding transaction context.
        /// </summary>
        /// <param name="msg">Incoming PA message</param>
        /// <param name="transactionOverrides">Output: transaction specific alert handling override</param>
        /// <returns>True if the message is processed by the transaction handle otherwise false</returns>
        internal bool TryProcessIncomingMessage(BasePAMessage msg, out TransactionOverrides? transactionOverrides)
        {
            // Assigned first so every return path leaves the output null unless an expected alert
            // sets it.
            transactionOverrides = null;
            // The meta transaction handler sees each message before any active transaction, so a
            // message classed as an alert is never routed to a transaction here.
            AlertProcessingResult result = this.metaTransactionHandler.TryProcessPaIncomingMessage(msg);
            switch (result.Status)
            {
                case AlertProcessingStatus.ExpectedAlert:
                    transactionOverrides = result.TransactionOverrides;
                    // An expected alert still reports false, and only the overrides tell it apart
                    // from an unknown alert.
                    return false;
                case AlertProcessingStatus.UnknownAlert:
                    return false;
                case AlertProcessingStatus.NotAlert:
                default:
                    // The cast types the protocol slot as string? to match the activeRequests key.
                    // The exact key, including the protocol instance id, is tried first.
                    var key = (msg.ProtocolAdapterId, (string?)msg.ProtocolId, msg.ProtocolInstanceId, msg.DeviceId, msg.RequestId);
                    if (this.activeRequests.TryGetValue(key, out ActiveTransactionInfo? info))
                    {
                        if(info.IsComposite)
                        {
                            info.CompositeTransaction.ProcessIncomingMessage(msg);
                        }
                        else
                        {
                            info.Transaction.IncomingMessage(msg);
                        }

                        return true;
                    }

                    // Look for the active transaction registered without a protocol instance identifier.
                    key = (msg.ProtocolAdapterId, (string?)msg.ProtocolId, null, msg.DeviceId, msg.RequestId);
                    // For example, a message with instance id X finds no entry for X, then reaches
                    // a transaction started with a null instance id for the same adapter,
                    // protocol, device and request.
                    if (this.activeRequests.TryGetValue(key, out info))
                    {
                        if (info.IsComposite)
                        {
                            info.CompositeTransaction.ProcessIncomingMessage(msg);
                        }
                        else
                        {
                            info.Transaction.IncomingMessage(msg);
                        }

                        return true;
                    }

                    // Reached when neither key is registered, for example for a message arriving
                    // after ExpireTransaction removed its entry.
                    Log.Error("Unexpected response message: {S}", msg?.ToString());
                    return false;
            }
        }

        /// <summary>
        /// Stores the transaction to be executed if transaction corresponding to the response is not active.
        /// </summary>
        /// <param name="info">Meta-data about the transaction</param>
        /// <param name="transaction">Transaction that has to be set off</param>
        /// <param name="protocol">Definition of the device profile to which the transaction belongs to</param>
        /// <param name="action">Definition of the action that initiated the transaction to be run</param>
        /// <param name="errorCode">Error code on transaction start failure</param>
        /// <param name="profile">Include read and write properties</param>
        /// <param name="msg">Message for response initiated transactions</param>
        /// <param name="transactionOverrides">Alert handling overrides</param>
        /// <returns>
        /// false if transaction is not started successfully otherwise true
        /// </returns>
        internal bool StartTransaction(
            TransactionInfo info,
            ProtocolDefinitions.Parser.Transaction transaction,
            Protocol protocol,
            Action action,
            out ErrorCodes errorCode,
            Dictionary<string, ProfileProperty>? profile = null,
            BasePAMessage? msg = null,
            TransactionOverrides? transactionOverrides = null)
        {
            errorCode = ErrorCodes.Success;

            var key = (info.ProtocolAdapterId, (string?)info.Protocold, info.ProtocolInstanceId, info.DeviceId, info.RequestId);

            // Only one transaction per five-part key may run. A second request with the same key
            // is refused with TransactionInProgress, and nothing is started.
            if (this.activeRequests.ContainsKey(key))
            {
                Log.Warning($"Request is already in progress ... ignoring command");
                errorCode = ErrorCodes.TransactionInProgress;
                return false;
            }

            // Drop disconnection tracking transaction if it arrives after device is disconnected
            if (info.ActionTrackingInfo.ActionTrackingFlag.HasFlag(ActionTrackingFlag.DisconnectionAction))
            {
                errorCode = ErrorCodes.DeviceNotConnected;
                Log.Debug("Transaction is for disconnected devices, dropping transaction");
                return false;
            }

            // IsComposite can throw for a cluster member role, and that exception propagates out
            // of StartTransaction before anything is registered.
            if (this.IsComposite(info, action, out CompositeTransactionBase? compositeTransactionToStart))
            {
                return this.StartCompositeTransaction(compositeTransactionToStart!, key, info, transaction, protocol,
                    action, out errorCode, profile);
            }

            return this.StartRegularTransaction(key, info, transaction, protocol, action, out errorCode, profile, msg,
                transactionOverrides);
        }

        private bool IsComposite(TransactionInfo info, Action? action, out CompositeTransactionBase? compositeTransactionToStart)
        {
            // The role is looked up even when action is null. With a null action, the result is
            // always the regular path.
            ProtocolAdapterClusterRole PaRole = TEAvailableMSServices.PAClusterManager.GetProtocolAdapterClusterRole(info.ProtocolAdapterId);

            if (action != null)
            {
                switch (PaRole)
                {
                    case ProtocolAdapterClusterRole.Standalone:
                        break;

                    case ProtocolAdapterClusterRole.ClusterPrimary:

                        // Only a cluster primary receiving an action that the cluster manager
                        // marks as addressable to cluster adapters becomes composite. Otherwise it
                        // falls through to the regular path.
                        if (TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(action.Id))
                        {
                            compositeTransactionToStart = new CompositeTransactionBase();
                            return true;
                        }
                        break;
                    case ProtocolAdapterClusterRole.ClusterMember:
                        // The same addressable action sent to a cluster member is refused with an
                        // exception rather than a false result.
                        if (TEAvailableMSServices.PAClusterManager.ActionAddressableToClusterPA(action.Id))
                            throw new Exception("impossible to send action '" + action.Id + "' to ProtocolAdapterClusterRole.ClusterMember");
                        break;
                }
            }

            compositeTransactionToStart = null;
            return false;
        }

        /// <summary>
        /// Set off a new transaction for the incoming request.
        /// <remarks>
        /// Also process meta transactions and populate errorCode on transaction start failure.
        /// </remarks>
        /// </summary>
        private bool StartRegularTransaction(
            (string ProtocolAdapterId, string? Protocold, string? ProtocolInstanceId, string DeviceId, uint requestedRequestId) key,
            TransactionInfo info,
            ProtocolDefinitions.Parser.Transaction transaction,
            Protocol protocol,
            Action action,
            out ErrorCodes errorCode,
            Dictionary<string, ProfileProperty>? profile = null,
            BasePAMessage? msg = null,
            TransactionOverrides? transactionOverrides = null)
        {
            errorCode = ErrorCodes.Success;
            bool isMetatransaction = this.metaTransactionHandler.CheckIsMetaTransaction(action, transaction);

            // Handle metatransactions - the result goes to meta handler instead of normally
            Action<IncomingManagementServerMessage> resultHandler = isMetatransaction 
                ? this.metaTransactionHandler.ProcessUnderlyingTransactionResult
                : this.msConnection.Send;

            // A meta transaction must be registered with the meta handler before the underlying
            // transaction exists. If registration fails, the method returns false with whatever
            // errorCode the handler set through ref, and no transaction is created or stored.
            if (isMetatransaction && !this.metaTransactionHandler.RegisterMetaTransaction(info, action, transaction,
                    msg, ref errorCode))
            {
                return false;
            }

            var newTransaction = new Transaction(
                protocol,
                action,
                info,
                transaction,
                this.ExpireTransaction,
                resultHandler,
                profile,
                transactionOverrides);

            ActiveTransactionInfo transactionInfo = new(newTransaction);
            // Registered before Start so TryProcessIncomingMessage can already find the key while
            // Start runs and afterwards.
            _ = this.activeRequests.TryAdd(key, transactionInfo);

            newTransaction.Start();

            // For a receive-initiated transaction, the message that triggered it is fed in right
            // after Start as its first input. When msg is null, nothing is fed.
            if (transaction.IsReceiveInitiated && msg != null)
            {
                newTransaction.IncomingMessage(msg);
            }

            return true;
        }

        private bool StartCompositeTransaction(
            CompositeTransactionBase compositeTransactionToStart, 
            (string ProtocolAdapterId, string?, string?, string, uint) compositeTrKey,
            TransactionInfo info,
            ProtocolDefinitions.Parser.Transaction transaction,
            Protocol protocol,
            Action action,
            out ErrorCodes errorCode,
            Dictionary<string, ProfileProperty>? profile = null)
        {
            errorCode = ErrorCodes.Success;

            // Results go straight to msConnection.Send here, because composite transactions skip
            // the meta transaction check made in StartRegularTransaction.
            compositeTransactionToStart.Initialize(protocol, action, info, transaction, ExpireTransaction, msConnection.Send, profile,
                TEAvailableMSServices.PAClusterManager);

            // Each returned pair holds the info and the transaction for one sub-transaction. When
            // the sequence is empty nothing is registered, yet the method still returns true with
            // Success.
            var res = compositeTransactionToStart.StartCompositeTransaction();
            if (res.Any())
            {
                ActiveTransactionInfo transactionInfo = new(compositeTransactionToStart);
                // The parent goes under the caller's key and each sub-transaction under a key
                // built from its own info, so incoming messages can be matched to either level.
                _ = activeRequests.TryAdd(compositeTrKey, transactionInfo);

                foreach (var compositeTransaction in res)
                {
                    var compositeTransactionInfo = compositeTransaction.Item1;
                    var transactionToStart = compositeTransaction.Item2;

                    var newKey = (compositeTransactionInfo.ProtocolAdapterId, compositeTransactionInfo.Protocold,
                        compositeTransactionInfo.ProtocolInstanceId, compositeTransactionInfo.DeviceId,
                        compositeTransactionInfo.RequestId);

                    _ = activeRequests.TryAdd(newKey, new ActiveTransactionInfo(transactionToStart));

                    transactionToStart.Start();
                }
            }

            return true;
        }
    }
}
