/*
 * Holds the state of one in-flight meta-transaction. RequestId and DeviceId read through Info, and
 * OperationIdUsageFlag reads through AlertBlocksCollection, so both must be set before those
 * properties are read.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    internal class MetaTransactionInfo
    {
        public uint RequestId { get { return this.Info.RequestId; } }
        
        public string DeviceId { get { return this.Info.DeviceId; } }

        public OperationIdEnum OperationIdUsageFlag => this.AlertBlocksCollection.OperationIdUsageFlag;

        public Priorities? ActionPriority { get; set; }

        public string ActionName { get; set; }

        public TransactionInfo Info { get; set; }

        public AlertBlocksCollection AlertBlocksCollection { get; set; }

        /// <summary>
        /// Set once the action response arrives; it decides whether an alert is held for later or
        /// can complete the transaction.
        /// </summary>
        public bool ResponseReceived { get; set; } = false;

        public bool AllAlertsNotActive { get; set; } = false;
        
        public string OperationId { get; set; }
    }
}
