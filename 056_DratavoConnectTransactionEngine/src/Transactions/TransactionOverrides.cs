/*
 * Carries the optional values that TransactionHandler takes from an expected alert and passes to
 * the next transaction it starts.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.TransactionEngine.Transactions
{
    /// <summary>
    /// Represents overriden properties for executed transaction
    /// </summary>
    public class TransactionOverrides
    {
        public string ActionName { get; set; }
        public Priorities? ActionPriority { get; set; }
        /// <summary>
        /// StartTransaction keys active requests on TransactionInfo.RequestId, so this value does
        /// not change the key a transaction is tracked under there.
        /// </summary>
        public uint? RequestId { get; set; }
        public bool? Success { get; set; }
        public bool? IsMetatransactionResponse { get; set; }
        public bool? PartialSuccess { get; set; }
        public uint? ErrorCode { get; set; }
        public uint? BatchTransactionId { get; set; }
        public ActionTrackingInfo ActionTrackingInfo { get; set; }
        public string Message { get; set; }
    }
}
