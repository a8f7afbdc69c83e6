namespace Dratavo.Connect.TransactionEngine.Statistics
{
    /// <summary>
    /// Stores number of messages that PA has sent and received
    /// </summary>
    internal class PAStatisticsInfo
    {
        public string ProtocolAdapterInternalId { get; set; }

        /// <summary>
        /// Number of plain messages
        /// </summary>
        public long NumMessagesSentTo;

        /// <summary>
        /// Number of devices batched in messages
        /// </summary>
        public long NumDevicesBatchedInMessages;

        /// <summary>
        /// Number of plain messages
        /// </summary>
        public long NumMessagesReceivedFrom;

        /// <summary>
        /// Counters default to zero. Callers in the service always pass zeros explicitly.
        /// </summary>
        public PAStatisticsInfo(string protocolAdapterInternalId,
            long numMessagesSent = 0,
            long numDevicesBatched = 0,
            long numMessagesReceived = 0)
        {
            ProtocolAdapterInternalId = protocolAdapterInternalId;
            NumMessagesSentTo = numMessagesSent;
            NumDevicesBatchedInMessages = numDevicesBatched;
            NumMessagesReceivedFrom = numMessagesReceived;
        }
    }
}
