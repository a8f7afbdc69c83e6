/*
 * Fans one cluster-level action out to a child transaction per cluster member, records each
 * child's completion and latest outgoing message, and, once every child has expired, sends one
 * merged response and expires itself. Initialize must run first to supply the context and the
 * handler callbacks. StartCompositeTransaction then builds children whose expiry and
 * outgoing-message callbacks point back into this instance, and the handler starts them.
 * ChildLocker together with IsFinalized makes finalization happen once and freezes cached messages
 * after it. The merged response copies a chosen child response, carries the composite's own ids
 * and lists every member's outcome as metadata.
 */
namespace Dratavo.Connect.TransactionEngine.Transactions;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;
using ProtocolDefinitions = Dratavo.Connect.ProtocolDefinitions;

/// <summary>
/// Base class for composite transactions
/// </summary>
public class CompositeTransactionBase
{
    /// <summary>
    /// Per-child record; IncomingMessage is overwritten by each outgoing message the child produces
    /// until the composite is finalized.
    /// </summary>
    protected class CompositeChildTransactionInfo
    {
        internal Transaction Transaction { get; set; }
        public bool IsCompleted { get; set; }

        public IncomingManagementServerMessage IncomingMessage { get; set; }
    }

    /// <summary>
    /// Guards IsCompleted, IsFinalized and IncomingMessage updates so that the
    /// all-children-completed check and the finalization flag change together.
    /// </summary>
    protected object ChildLocker { get; } = new();

    /// <summary>
    /// Active transaction info for each child
    /// </summary>
    protected ConcurrentDictionary<uint, CompositeChildTransactionInfo> activeChildTransactions = new();

    #region Base Transaction Properties

    protected TransactionInfo TransactionInfo { get; private set; }

    protected ProtocolDefinitions.Parser.Transaction Transaction { get; private set; }

    protected Protocol Protocol { get; private set; }

    protected ProtocolDefinitions.Models.Actions.Action Action { get; private set; }

    protected Dictionary<string, ProtocolDefinitions.Models.Profile.ProfileProperty> Profile { get; private set; }

    #endregion

    /// <summary>
    /// Supplies the member PA ids of the cluster and fresh request ids for the children.
    /// </summary>
    protected MessageHandlers.IPAClusterManager ClusterManager { get; private set; }

    #region Service Methods from TransactionHandler

    /// <summary>
    /// Called once for each expiring child and once more for the composite itself after
    /// finalization.
    /// </summary>
    protected Action<TransactionInfo> ExpireTransaction { get; private set; }

    /// <summary>
    /// May be null, in which case finalization sends nothing but the composite still expires.
    /// </summary>
    protected Action<IncomingManagementServerMessage> SendResultMessage { get; private set; }

    #endregion

    /// <summary>
    /// Set once, under ChildLocker, by whichever child expiry finds all children completed.
    /// </summary>
    protected bool IsFinalized { get; set; }

    #region Public Methods

    /// <summary>
    /// Initialize the composite transaction
    /// </summary>
    public void Initialize(
        Protocol protocol,
        ProtocolDefinitions.Models.Actions.Action action,
        TransactionInfo transactionInfo,
        ProtocolDefinitions.Parser.Transaction transaction,
        Action<TransactionInfo> expireTransaction,
        Action<IncomingManagementServerMessage> sendResultMessage,
        Dictionary<string, ProtocolDefinitions.Models.Profile.ProfileProperty> profile,
        MessageHandlers.IPAClusterManager clusterManager)
    {
        // StartCompositeTransaction dereferences ClusterManager and TransactionInfo, so this must
        // run before it.
        TransactionInfo = transactionInfo;
        Transaction = transaction;
        Protocol = protocol;
        Action = action;
        Profile = profile;
        ExpireTransaction = expireTransaction;
        SendResultMessage = sendResultMessage;
        ClusterManager = clusterManager;
    }

    #endregion

    #region Methods for TransactionHandler

    /// <summary>
    /// Start composite transaction, return a list of child transactions to be started by TransactionHandler
    /// </summary>
    internal virtual List<Tuple<TransactionInfo, Transaction>> StartCompositeTransaction()
    {
        // With no members, no children are created, and since only a child expiry triggers
        // finalization, none follows.
        IEnumerable<string> clusterPaInternalIds = ClusterManager.GetClusterMemberInternalIds(TransactionInfo.ProtocolAdapterId);
        List<Tuple<TransactionInfo, Transaction>> childTransactions = new();

        foreach (string clusterPaInternalId in clusterPaInternalIds)
        {
            // Each child copies the composite's info but gets a new request id and the member's PA
            // id; tracking info stays null here because BuildClusterActionResponseFromTemplate
            // takes it from the composite.
            TransactionInfo childTransactionInfo = new()
            {
                RequestId = ClusterManager.GetNextRequestId(),
                ProtocolAdapterId = clusterPaInternalId,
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
                UseClusterLoadBalancing = TransactionInfo.UseClusterLoadBalancing
            };

            // The child shares the composite's protocol, action, definition and profile, and its
            // expiry and outgoing-message callbacks route back into this instance.
            Transaction childTransaction = new(
                Protocol,
                Action,
                childTransactionInfo,
                Transaction,
                ProcessChildTransactionExpired,
                ProcessChildTransactionOutgoingMessage,
                Profile);

            // Children are only returned here; the caller is the one that starts them.
            childTransactions.Add(new Tuple<TransactionInfo, Transaction>(childTransactionInfo, childTransaction));

            // TryAdd returns false on a repeated request id, so such a child would still be
            // returned but never tracked.
            activeChildTransactions.TryAdd(childTransactionInfo.RequestId, new()
            {
                Transaction = childTransaction,
                IsCompleted = false
            });
        }

        // Example: a cluster of three members yields three children and three tracking entries,
        // each marked not completed.
        return childTransactions;
    }

    #endregion

    #region Methods for TransactionHandler (not default)

    /// <summary>
    /// Optional process incoming message in the composite transaction
    /// </summary>
    internal virtual void ProcessIncomingMessage(Dratavo.Connect.TransactionEngine.Messages.BasePAMessage msg)
    {
    }

    #endregion

    #region Child expiration helper method - allow child to notify composite when finished

    /// <summary>
    /// Called when a child transaction expires
    /// </summary>
    internal virtual void ProcessChildTransactionExpired(TransactionInfo info)
    {
        // An expiry whose request id is not a tracked child is ignored without notifying the
        // handler.
        if (!activeChildTransactions.TryGetValue(info.RequestId, out CompositeChildTransactionInfo childInfo))
        {
            return;
        }

        // Update child state
        bool needFinalization = false;
        // Example: when children A and B expire at the same time, whichever takes the lock second
        // sees both completed and IsFinalized still false, so only it finalizes.
        lock (ChildLocker)
        {
            childInfo.IsCompleted = true;

            // Check the need to finalization before notification
            needFinalization = !IsFinalized && activeChildTransactions.All(x => x.Value.IsCompleted);
            // Setting the flag inside the lock is what keeps a second caller from also finalizing.
            if (needFinalization)
            {
                IsFinalized = true;
            }
        }

        // Notify first expired child
        ExpireTransaction(info);

        // Check is all children are expired - send response
        if (needFinalization)
        {
            // Runs outside the lock, after the child's own expiry has been reported; the composite
            // is expired only after the result has been sent.
            PerformTransactionFinalization();

            // Notify composite expired
            ExpireTransaction(TransactionInfo);
        }
    }

    #endregion

    #region Child outgoing messages helper

    /// <summary>
    /// Called when child transaction has an outgoing message
    /// </summary>
    internal virtual void ProcessChildTransactionOutgoingMessage(IncomingManagementServerMessage msg)
    {
        // The lookup uses the child's request id carried in the action response; messages with an
        // unknown id are dropped.
        if (activeChildTransactions.TryGetValue(msg.ActionResponse.RequestId, out CompositeChildTransactionInfo ci))
        {
            lock (ChildLocker)
            {
                // Once finalized, later messages no longer change the cached results used by the
                // merged response.
                if (!IsFinalized)
                {
                    // cache last last message
                    ci.IncomingMessage = msg;
                }
            }
        }
    }

    #endregion

    #region Methods that must be overriden

    /// <summary>
    /// Perform transaction finalization
    /// </summary>
    protected virtual void PerformTransactionFinalization()
    {
        // A null callback skips building the result entirely.
        if (SendResultMessage != null)
        {
            IncomingManagementServerMessage result = BuildResultMessage();
            if (result != null)
            {
                // Not called when no child ever produced an action response, because the result is
                // then null.
                SendResultMessage(result);
            }
        }
    }

    #endregion

    #region Methods that can be overriden

    /// <summary>
    /// Build cluster action response message
    /// </summary>
    protected virtual IncomingManagementServerMessage BuildResultMessage()
    {
        // A null template means no child ever reported, and the composite then yields no result
        // message.
        ActionResponse template = FindDefaultTemplateForResponse();
        if (template == null)
        {
            return null;
        }

        // The id fields come from the composite and everything else from the template, before the
        // per-member metadata is attached.
        ActionResponse clusterActionResponse = BuildClusterActionResponseFromTemplate(template);
        SetTransactionClusterMetadata(clusterActionResponse);

        return new()
        {
            ActionResponse = clusterActionResponse
        };
    }

    /// <summary>
    /// Find default template for action response in composite transaction
    /// </summary>
    protected ActionResponse FindDefaultTemplateForResponse()
    {
        // Compose Action Response
        // Attempt 1: Try to find the first success PA
        ActionResponse template = activeChildTransactions
            .Values
            .FirstOrDefault(x => x.IncomingMessage?.ActionResponse != null && (x.IncomingMessage?.ActionResponse.Success ?? false))?.IncomingMessage?.ActionResponse;

        // Attempt 2: Find the first available action response
        if (template == null)
        {
            // Second attempt, reached when no child reported success: take any child that produced
            // an action response. ConcurrentDictionary enumeration order is unspecified, so which
            // matching child counts as first is arbitrary in both attempts.
            CompositeChildTransactionInfo firstByAnyChildTransactionInfo = activeChildTransactions
                .Values
                .FirstOrDefault(x => x.IncomingMessage?.ActionResponse != null);
            if (firstByAnyChildTransactionInfo == null)
            {
                return null;
            }

            IncomingManagementServerMessage firstByAny = firstByAnyChildTransactionInfo.IncomingMessage;
            if (firstByAny == null)
            {
                return null;
            }

            // use the first response as template
            template = firstByAny.ActionResponse;
        }

        return template;
    }

    /// <summary>
    /// Cluster action response based on template
    /// </summary>
    protected ActionResponse BuildClusterActionResponseFromTemplate(ActionResponse template)
    {
        // Example: if every child failed with message M, the result has Success false and Message
        // M but ErrorCode 0, while its request id, PA id and tracking info are the composite's
        // own.
        return new()
        {
            // Stuff from the current transaction info
            ProtocolAdapterInternalId = TransactionInfo.ProtocolAdapterId,
            ActionTrackingInfo = TransactionInfo.ActionTrackingInfo,
            RequestId = TransactionInfo.RequestId,

            // Stuff from the template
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
            ErrorCode = 0
        };
    }

    /// <summary>
    /// Default implementation - Attach metadata about all collected responses from cluster members - override to change
    /// </summary>
    protected void SetTransactionClusterMetadata(ActionResponse actionResponce)
    {
        // One item per child that produced a response; children that never reported are left out,
        // so three members with two responses give two items.
        List<ActionResponseClusterMetadataItem> clusterMembers = [];
        foreach (CompositeChildTransactionInfo ti in activeChildTransactions.Values)
        {
            ActionResponse summaryResponse = ti?.IncomingMessage?.ActionResponse;
            if (summaryResponse != null)
            {
                clusterMembers.Add(new()
                {
                    MemberPaInternalId = summaryResponse.ProtocolAdapterInternalId,
                    Success = summaryResponse.Success
                });
            }
        }

        // Metadata is left untouched when no child reported.
        if (clusterMembers.Any())
        {
            // A new dictionary replaces any Metadata already present on the response.
            actionResponce.Metadata = new();
            actionResponce.Metadata.Add(ActionResponseMetadataIds.ActionResponseClusterMetadata, new ActionResponseClusterMetadata(clusterMembers));
        }
    }

    #endregion
}
