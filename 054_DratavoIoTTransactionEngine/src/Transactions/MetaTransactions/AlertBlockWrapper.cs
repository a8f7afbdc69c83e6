/*
 * Wraps one parsed protocol alert block so the transaction engine can read its timeout, expected
 * message id, operation id source, JSON paths and success/failure alert ids. It also carries a
 * mutable Processed flag, which AlertBlocksCollection sets once an alert for this block has been
 * handled.
 */
using System.Collections.Generic;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    /// <summary>
    /// That class is a wrapper for the protocol definitions transaction alert blocks.
    /// </summary>
    internal class AlertBlockWrapper
    {
        private AlertBlock alertBlock;

        public string RelatedInputId { get; }
        public string TimeoutAlertId => alertBlock.timeoutAlertId;
        public string Timeout => alertBlock.timeout;

        public OperationIdEnum OperationIdSource => alertBlock.operationIdSource;
        public Dictionary<DataPointSemanticType, AlertBlockPathInfo> JsonPaths => alertBlock?.JsonPaths;

        public string ExpectedMessageId => alertBlock.MessageId;
        /// <summary>
        /// A missing success case, enumeration or value list yields a new empty list on every read,
        /// so callers can use Count and Contains without null checks; items added to that empty
        /// list are not kept.
        /// </summary>
        public List<string> SuccessAlertIds => alertBlock.SuccessCase?.Enumeration?.Value ?? new List<string>();
        public List<string> FailureAlertIds => alertBlock.FailureCase?.Enumeration?.Value ?? new List<string>();

        public bool Processed { get; set; }

        public AlertBlockWrapper(AlertBlock alertBlock)
        {
            this.alertBlock = alertBlock;
        }
    }
}
