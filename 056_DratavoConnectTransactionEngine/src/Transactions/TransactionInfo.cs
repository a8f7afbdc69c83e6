using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.TransactionEngine.Transactions
{
    /// <summary>
    /// The first five identity fields plus RequestId make up the active-request key used by
    /// TransactionHandler.
    /// </summary>
    public class TransactionInfo
    {
        public string ProtocolAdapterId { get; set; }
        public string Protocold { get; set; }
        public string ProtocolInstanceId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceProfileId { get; set; }
        public string DeviceProfileApiId { get; set; }

        public uint RequestId { get; set; }

        /// <summary>
        /// The Unix time (UTC) that this transaction must have been completed by
        /// </summary>
        public long UnixTransactionExpirtyTime { get; set; }

        public ActionTrackingInfo ActionTrackingInfo { get; set; }

        public bool IsBatchTransaction { get; set; }

        /// <summary>
        /// Indicates whether this action may continue through the Cluster PA in a load-balanced manner
        /// </summary>
        public bool UseClusterLoadBalancing { get; set; }

        public (uint RequestId, string DeviceId)[] TransactionStack { get; set; }
        public uint? BatchTransactionId { get; set; }

        /// <summary>
        /// The ID of the operation executed in a composite action
        /// </summary>
        public string OperationId { get; set; }

    }
}
