/*
 * Fans one transaction out to every member of a protocol adapter cluster and merges the members'
 * replies into one result. Initialize stores the context and must run before
 * StartCompositeTransaction. StartCompositeTransaction then builds one child Transaction per
 * member, each with its own request ID, and records it in activeChildTransactions. Children report
 * back through ProcessChildTransactionOutgoingMessage, which stores each reply, and
 * ProcessChildTransactionExpired, which marks a child completed. When the last child completes,
 * the parent finalizes once: it picks a template reply, rewrites it with the parent's identifiers,
 * attaches per-member metadata, sends it and expires the parent.
 */
using System.Collections.Concurrent;
using Dratavo.IoT.ProtocolDefinitions.Loader;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.TransactionEngine.Communication;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
using Dratavo.IoT.TransactionEngine.Messages;

namespace Dratavo.IoT.TransactionEngine.Transactions
{
    public class CompositeTransactionBase
    {
        protected TransactionInfo TransactionInfo { get; private set; }

        protected Dratavo.IoT.ProtocolDefinitions.Parser.Transaction Transaction { get; private set; }

        protected Protocol Protocol { get; private set; }

        protected Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action Action { get; private set; }

        protected Dictionary<string, ProfileProperty> Profile { get; private set; }

        protected IPAClusterManager ClusterManager { get; private set; }

        protected Action<TransactionInfo> ExpireTransaction { get; private set; }

        protected Action<IncomingManagementServerMessage> SendResultMessage { get; private set; }

        /// <summary>
        /// Keyed by child request ID. Entries are added in StartCompositeTransaction and are not
        /// removed here, so finalization can still read every child's reply.
        /// </summary>
        protected ConcurrentDictionary<uint, CompositeChildTransactionInfo> activeChildTransactions = new ConcurrentDictionary<uint, CompositeChildTransactionInfo>();

        /// <summary>
        /// Serializes changes to IsCompleted, IncomingMessage and IsFinalized, so the all-completed
        /// check and the finalized flag change together.
        /// </summary>
        protected object ChildLocker { get; } = new object();
        
        protected bool IsFinalized { get; set; }            
        
        /// <summary>
        /// expireTransaction and sendResultMessage are the callbacks used when children and the
        /// parent complete. ClusterManager and TransactionInfo must be set here before children are
        /// built.
        /// </summary>
        public void Initialize(
            Protocol protocol,
            Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action action,
            TransactionInfo transactionInfo,
            Dratavo.IoT.ProtocolDefinitions.Parser.Transaction transaction,
            Action<TransactionInfo> expireTransaction,
            Action<IncomingManagementServerMessage> sendResultMessage,
            Dictionary<string, ProfileProperty> profile,
            IPAClusterManager clusterManager)
        {
            TransactionInfo = transactionInfo;
            Transaction = transaction;
            Protocol = protocol;
            Action = action;
            Profile = profile;
            ExpireTransaction = expireTransaction;
            SendResultMessage = sendResultMessage;
            ClusterManager = clusterManager;
        }

        internal virtual List<Tuple<TransactionInfo, Transaction>> StartCompositeTransaction()
        {
            // One child is created per returned member ID. If the list is empty, no child is
            // registered and no child expiry can trigger finalization.
            var clusterPaIds = ClusterManager.GetClusterMemberInternalIds(TransactionInfo.ProtocolAdapterId);

            var childTransactions = new List<Tuple<TransactionInfo, Transaction>>();
            foreach (var memberPaId in clusterPaIds)
            {
                // Each child copies the parent's device, batch, protocol, stack and expiry fields.
                // It gets a fresh request ID and the member's adapter ID, and ActionTrackingInfo
                // is null because only the parent's value goes into the final response.
                var childTransactionInfo = new TransactionInfo()
                {
                    RequestId = ClusterManager.GetNextRequestId(),
                    ProtocolAdapterId = memberPaId,
                    ActionTrackingInfo = null,
                    DeviceProfileId = TransactionInfo.DeviceProfileId,
                    BatchTransactionId = TransactionInfo.BatchTransactionId,
                    DeviceId = TransactionInfo.DeviceId,
                    DeviceProfileApiId = TransactionInfo.DeviceProfileApiId,
                    IsBatchTransaction = TransactionInfo.IsBatchTransaction,
                    Protocold = TransactionInfo.Protocold,
                    ProtocolInstanceId = TransactionInfo.ProtocolInstanceId,
                    TransactionStack = TransactionInfo.TransactionStack,
                    UnixTransactionExpirtyTime = TransactionInfo.UnixTransactionExpirtyTime,
                    UseClusterLoadBalancing = TransactionInfo.UseClusterLoadBalancing,
                };

                // The child's expiry and outgoing-message callbacks point back at this object,
                // which is how member results reach the composite.
                var childTransaction = new Transaction(
                    Protocol, Action, childTransactionInfo, Transaction,
                    ProcessChildTransactionExpired,
                    ProcessChildTransactionOutgoingMessage,
                    Profile,
                    null);

                childTransactions.Add(new Tuple<TransactionInfo, Transaction>(childTransactionInfo, childTransaction));

                // TryAdd ignores a duplicate request ID, so the first child registered under that
                // ID is kept.
                activeChildTransactions.TryAdd(childTransactionInfo.RequestId, new CompositeChildTransactionInfo()
                {
                    Transaction = childTransaction,
                    IsCompleted = false
                });
            }

            // The caller receives the children to start, and nothing in this method starts them.
            return childTransactions;
        }

        /// <summary>
        /// The base class ignores incoming adapter messages, and a subclass may override this.
        /// </summary>
        internal virtual void ProcessIncomingMessage(BasePAMessage msg)
        {
        }

        internal virtual void ProcessChildTransactionExpired(TransactionInfo info)
        {
            // Expiry of a request ID that is not registered as a child is ignored.
            if (!activeChildTransactions.TryGetValue(info.RequestId, out var childTransaction))
            {
                return;
            }

            var isFinalized = false;
            lock (ChildLocker)
            {
                childTransaction.IsCompleted = true;

                // Only the first caller that finds every child completed while IsFinalized is
                // false gets true here. With three children, the first two expiries still see an
                // incomplete child, and the third sees all completed and sets IsFinalized. Any
                // later caller then sees IsFinalized and skips.
                isFinalized = !IsFinalized && activeChildTransactions.All(x => x.Value.IsCompleted);
                if (isFinalized)
                {
                    IsFinalized = true;
                }
            }

            // Each registered child is expired outside the lock, whether or not the parent
            // finalizes.
            ExpireTransaction(info);

            if (isFinalized)
            {
                //Build and send Result message here
                PerformTransactionFinalization();
                // The parent is expired with its own TransactionInfo only after the result has
                // been sent.
                ExpireTransaction(TransactionInfo);
            }
        }

        internal virtual void ProcessChildTransactionOutgoingMessage(IncomingManagementServerMessage msg)
        {
            // Replies are matched to children by the request ID in the action response, and
            // unknown IDs are dropped. A later reply for the same child replaces the earlier one.
            if (activeChildTransactions.TryGetValue(msg.ActionResponse.RequestId, out var childTransaction))
            {
                lock (ChildLocker)
                {
                    // Once finalized, stored replies no longer change, because the result is built
                    // outside the lock after IsFinalized is set.
                    if (!IsFinalized)
                    {
                        childTransaction.IncomingMessage = msg;
                    }
                }
            }
        }

        protected virtual void PerformTransactionFinalization()
        {
            // Nothing is sent when no callback was supplied or no child has replied.
            if (SendResultMessage != null)
            {
                var result = BuildResultMessage();
                if (result != null)
                {
                    SendResultMessage(result);
                }
            }
        }

        protected virtual IncomingManagementServerMessage? BuildResultMessage()
        {
            // Without any child reply there is no template, so no result is built.
            var template = FindDefaultTemplateForResponse();
            if (template == null)
            {
                return null;
            }

            var result = BuildClusterActionResponseFromTemplate(template);
            SetTransactionClusterMetadata(result);

            return new IncomingManagementServerMessage()
            {
                ActionResponse = result
            };
        }

        /// <summary>
        /// Prefers a successful reply and falls back to any reply. For example, replies of fail,
        /// success, fail yield the success, while three failures yield whichever failure is found
        /// first. The order follows the dictionary's enumeration, not arrival time.
        /// </summary>
        protected ActionResponse? FindDefaultTemplateForResponse()
        {
            //Return success response from any PA in base logic.
            var template = activeChildTransactions.Values.FirstOrDefault(x => x.IncomingMessage?.ActionResponse != null && x.IncomingMessage?.ActionResponse.Success == true)?.IncomingMessage?.ActionResponse;
            if (template == null)
            {
                //Return any response from any PA if any response was received
                template = activeChildTransactions.Values.FirstOrDefault(x => x.IncomingMessage?.ActionResponse != null)?.IncomingMessage?.ActionResponse;
                if (template == null)
                {
                    //Return null if nothing was fetched
                    return null;
                }
            }

            return template;
        }

        /// <summary>
        /// Adapter, tracking info and request ID come from the parent, so the host sees one reply
        /// to its original request. All other fields are copied from the template, except
        /// ErrorCode, which is reset to zero even when the template failed.
        /// </summary>
        protected ActionResponse BuildClusterActionResponseFromTemplate(ActionResponse template)
        {
            return new ActionResponse()
            {
                ProtocolAdapterInternalId = TransactionInfo.ProtocolAdapterId,
                ActionTrackingInfo = TransactionInfo.ActionTrackingInfo,
                RequestId = TransactionInfo.RequestId,
                Success = template.Success,
                Message = template.Message,
                TimeStamp = template.TimeStamp,
                RegisterAPISettingsJson = template.RegisterAPISettingsJson,
                ActionId = template.ActionId,
                Priority = template.Priority,
                ActionName = template.ActionName,
                ProtocolInstanceAddress = template.ProtocolInstanceAddress,
                ProtocolInternalId = template.ProtocolInternalId,
                BatchTransactionId = template.BatchTransactionId,
                DeviceInternalId = template.DeviceInternalId,
                DeviceProfileInternalId = template.DeviceProfileInternalId,
                DeviceState = template.DeviceState,
                IsLongRunning = template.IsLongRunning,
                IsMetatransactionResponse = template.IsMetatransactionResponse,
                PartialSuccess = template.PartialSuccess,
                ErrorCode = 0u
            };
        }

        /// <summary>
        /// Lists each child that replied, with its adapter ID and success flag, and leaves out
        /// children with no reply. Metadata is assigned only when at least one entry exists.
        /// </summary>
        protected void SetTransactionClusterMetadata(ActionResponse actionResponce)
        {
            var memberPaResponces = new List<ActionResponseClusterMetadataItem>();
            foreach (var t in activeChildTransactions.Values)
            {
                var response = t?.IncomingMessage?.ActionResponse;
                if (response != null)
                {
                    memberPaResponces.Add(new ActionResponseClusterMetadataItem()
                    {
                        MemberPaInternalId = response.ProtocolAdapterInternalId,
                        Success = response.Success
                    });
                }
            }

            if (memberPaResponces.Any())
            {
                actionResponce.Metadata = new Dictionary<ActionResponseMetadataIds, object>();
                actionResponce.Metadata.Add(ActionResponseMetadataIds.ClusterMetadata, new ActionResponseClusterMetadata(memberPaResponces));
            }
        }

        /// <summary>
        /// Per-child state: IsCompleted is set on expiry, and IncomingMessage holds the child's
        /// latest reply.
        /// </summary>
        protected class CompositeChildTransactionInfo
        {
            internal Transaction Transaction { get; set; }
            public bool IsCompleted { get; set; }
            public IncomingManagementServerMessage? IncomingMessage { get; set; } = null;
        }
    }
}
