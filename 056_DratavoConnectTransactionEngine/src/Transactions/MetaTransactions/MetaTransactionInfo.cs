/*
 * Holds the state of one meta-transaction: its TransactionInfo, from which the request and device
 * ids are read, its alert blocks, its action name and priority, and the flags set as the response
 * arrives. The operation id flag comes from the alert blocks.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Parser;

namespace Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions
{
    internal class MetaTransactionInfo
    {
        public uint RequestId => Info.RequestId;

        public string DeviceId => Info.DeviceId;

        public Priorities? ActionPriority { get; set; }

        public string ActionName { get; set; }

        public TransactionInfo Info { get; set; }

        public AlertBlocksCollection AlertBlocksCollection { get; set; }

        public bool ResponseReceived { get; set; }

        public bool AllAlertsNotActive { get; set; }

        public OperationIdEnum OperationIdUsageFlag => AlertBlocksCollection.OperationIdUsageFlag;

        public string OperationId { get; set; }
    }
}
