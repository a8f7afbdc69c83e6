/*
 * Selects from a transaction's alert blocks the ones active for a given action: blocks with no
 * required input path, or whose required input is among the action inputs that carry values. It
 * then tracks which of those blocks have been satisfied by incoming alerts. Alert ids of blocks
 * without an operation id source are pooled into ExclusiveAlertIds, which the meta-transaction
 * registry uses to route alerts to this transaction. ProcessIncomingAlertId marks the first
 * matching unprocessed block and records failures. The timeout, index and message id queries
 * identify blocks by their position in the list, which is filled only in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Parser;

namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    /// <summary>
    /// This class helps to deal with a list of transaction alert blocks and it has operations to validate
    /// the whole meta-transaction. This class is not thread safe.
    /// </summary>
    internal class AlertBlocksCollection
    {
        /// <summary>
        /// Positions in this list are the block indexes reported in AlertBlocksTimeoutsInfo and
        /// AlertBlocksUpdateInfo and accepted by AlertMessageIdByAlertBlockIndex.
        /// </summary>
        private readonly List<AlertBlockWrapper> alertBlocks;

        public IReadOnlyCollection<AlertBlockWrapper> AlertBlocks => alertBlocks.AsReadOnly();

        public IEnumerable<AlertBlockWrapper> NotProcessedAlertBlocks => alertBlocks.Where(x => !x.Processed);
        public HashSet<string> ExclusiveAlertIds { get; }

        public bool AllAlertsReceived => alertBlocks.All(x => x.Processed);
        public bool AnyFailed { get; private set; }
        public OperationIdEnum OperationIdUsageFlag { get; }

        public AlertBlocksCollection(ProtocolDefinitions.Models.Actions.Action action, Transaction transaction)
        {
            alertBlocks = new List<AlertBlockWrapper>();

            // An input counts as supplied only when its value list is non-null and non-empty; for
            // inputs a=[1] and b=[] the result is [a].
            var actionInputIds = action.Inputs.Where(x => x.Value?.Values?.Value != null && x.Value?.Values?.Value.Count > 0)
                                              .Select(x => x.Key)
                                              .ToList();

            foreach (var alertBlock in transaction.AlertBlocks)
            {
                if (string.IsNullOrEmpty(alertBlock.requiredInputPath) || alertBlock.DoesTransactionContainRequiredInputPath(actionInputIds, transaction))
                {
                    alertBlocks.Add(new AlertBlockWrapper(alertBlock));
                }
            }

            // Only a capacity hint: it is the sum of list sizes for blocks without an operation id
            // source. Ids shared between blocks collapse in the set, so with lists of 2+1 and 1+0
            // ids the capacity is 4, but the set may hold fewer.
            var maxExclusiveAlertIdCount = alertBlocks.Sum(x => x.OperationIdSource == OperationIdEnum.None ? x.SuccessAlertIds.Count + x.FailureAlertIds.Count : 0);
            ExclusiveAlertIds = new HashSet<string>(maxExclusiveAlertIdCount);
            foreach (var alertBlockWrapper in alertBlocks.Where(x => x.OperationIdSource == OperationIdEnum.None))
            {
                ExclusiveAlertIds.UnionWith(alertBlockWrapper.SuccessAlertIds);
                ExclusiveAlertIds.UnionWith(alertBlockWrapper.FailureAlertIds);
            }

            OperationIdUsageFlag = MetaTransactionHelper.GetOperationIdUsageFlag(transaction);
        }

        /// <summary>
        /// Uses the same filter as the constructor but stops at the first active block, telling
        /// callers whether a collection for this action would contain any blocks without building
        /// one. Keep both filters identical.
        /// </summary>
        public static bool ActiveAlertBlocksExists(ProtocolDefinitions.Models.Actions.Action action, Transaction transaction)
        {
            var actionInputIds = action.Inputs.Where(x => x.Value?.Values?.Value != null && x.Value?.Values?.Value.Count > 0)
                                              .Select(x => x.Key)
                                              .ToList();

            foreach (var alertBlock in transaction.AlertBlocks)
            {
                if (string.IsNullOrEmpty(alertBlock.requiredInputPath) || alertBlock.DoesTransactionContainRequiredInputPath(actionInputIds, transaction))
                {
                    return true;
                }
            }

            return false;
        }

        public List<AlertBlocksTimeoutsInfo> GetTimeoutPerNotProcessedAlertBlock(int defaultValueMs)
        {
            var list = new List<AlertBlocksTimeoutsInfo>();
            for (var i = 0; i < alertBlocks.Count; i++)
            {
                var alertBlock = alertBlocks[i];
                if (!alertBlock.Processed)
                {
                    AlertBlocksTimeoutsInfo result;
                    // Timeout is text holding seconds, so "30" gives 30000 ms; null, empty or
                    // non-numeric text falls back to defaultValueMs with Default set to true.
                    if (int.TryParse(alertBlock.Timeout, out var seconds))
                    {
                        result = new AlertBlocksTimeoutsInfo { AlertBlockIndex = (byte)i, TimeoutMs = 1000 * seconds, Default = false };
                    }
                    else
                    {
                        result = new AlertBlocksTimeoutsInfo { AlertBlockIndex = (byte)i, TimeoutMs = defaultValueMs, Default = true };
                    }

                    list.Add(result);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns list positions of blocks not yet processed, in ascending order.
        /// </summary>
        public List<int> GeIndexesOfNotProcessedAlertBlocks()
        {
            var list = new List<int>();
            for (var i = 0; i < alertBlocks.Count; i++)
            {
                if (!alertBlocks[i].Processed)
                {
                    list.Add(i);
                }
            }

            return list;
        }

        /// <summary>
        /// Updates the collection of alert blocks (it sets status as processed and updates common statistics) 
        /// </summary>
        /// <param name="alertId">Incoming alert id</param>
        /// <returns>Update information; Processed is true if the alert matched a not processed alert block</returns>
        public AlertBlocksUpdateInfo ProcessIncomingAlertId(string alertId)
        {
            var info = new AlertBlocksUpdateInfo { TotalAlertBlocks = alertBlocks.Count };

            // Blocks are scanned in list order and, for each block, success ids are checked before
            // failure ids; the first unprocessed block listing the id wins. An id listed by
            // several blocks therefore satisfies one block per call, and a repeated alert moves on
            // to the next block that lists it.
            for (var i = 0; i < alertBlocks.Count; i++)
            {
                var alertBlock = alertBlocks[i];
                if (alertBlock.Processed)
                {
                    continue;
                }

                if (alertBlock.SuccessAlertIds.Contains(alertId))
                {
                    info.Processed = true;
                    info.AlertBlockIndex = i;
                    alertBlock.Processed = true;
                    break;
                }

                if (alertBlock.FailureAlertIds.Contains(alertId))
                {
                    // AnyFailed is never cleared, so one matched failure id marks the whole
                    // meta-transaction as failed.
                    AnyFailed = true;

                    info.Processed = true;
                    info.AlertBlockIndex = i;
                    alertBlock.Processed = true;
                    break;
                }
            }

            // Counts every processed block, including ones matched by a failure id or forced by
            // MarkAllAsProcessed; with 3 blocks, one matched by success and one by failure, this
            // is 2 of 3.
            info.SuccessfulAlertBlocks = alertBlocks.Count(x => x.Processed);
            return info;
        }

        public void MarkAllAsProcessed()
        {
            // Makes AllAlertsReceived true and NotProcessedAlertBlocks empty; AnyFailed is left as
            // it was.
            foreach (var alertBlock in alertBlocks)
            {
                alertBlock.Processed = true;
            }
        }

        public string AlertMessageIdByAlertBlockIndex(int alertBlockIndex)
        {
            // Valid indexes are 0 to Count - 1; anything else throws a plain Exception.
            if (alertBlockIndex < 0 || alertBlockIndex >= alertBlocks.Count)
            {
                throw new Exception($"Alert block index ({alertBlockIndex}) is outside of the range");
            }

            return alertBlocks[alertBlockIndex].ExpectedMessageId;
        }
    }

    /// <summary>
    /// One entry per unprocessed block, as built by GetTimeoutPerNotProcessedAlertBlock.
    /// </summary>
    internal struct AlertBlocksTimeoutsInfo
    {
        public byte AlertBlockIndex { get; set; }
        public int TimeoutMs { get; set; }
        public bool Default { get; set; }
    }

    /// <summary>
    /// Result of ProcessIncomingAlertId; AlertBlockIndex is meaningful only when Processed is true.
    /// </summary>
    internal struct AlertBlocksUpdateInfo
    {
        public bool Processed { get; set; }
        public int AlertBlockIndex { get; set; }

        public int TotalAlertBlocks { get; set; }
        public int SuccessfulAlertBlocks { get; set; }
    }
}
