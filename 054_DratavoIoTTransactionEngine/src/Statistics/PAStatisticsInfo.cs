namespace Dratavo.IoT.TransactionEngine.Statistics
{
    /// <summary>
    /// PA statistics which are saved in the <see cref="PAStatisticsService.ProtocolAdapterStatistics"/> service registry
    /// </summary>
    internal class PAStatisticsInfo
    {
        #region Properties
        /// <summary>
        /// Counters are public fields rather than properties so they can be passed by ref to
        /// Interlocked operations.
        /// </summary>
        public string ProtocolAdapterInternalId { get; set; }
        public long NumMessagesSentTo;
        public long NumDevicesBatchedInMessages;
        public long NumMessagesReceivedFrom;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for <see cref="PAStatisticsInfo"/>
        /// </summary>
        /// <param name="protocolAdapterInternalId"></param>
        /// <param name="numMessagesSent"></param>
        /// <param name="numDevicesBatched"></param>
        /// <param name="numMessagesReceived"></param>
        public PAStatisticsInfo(string protocolAdapterInternalId, long numMessagesSent = 0, long numDevicesBatched = 0, long numMessagesReceived = 0)
        {
            this.ProtocolAdapterInternalId = protocolAdapterInternalId;
            this.NumMessagesSentTo = numMessagesSent;
            this.NumDevicesBatchedInMessages = numDevicesBatched;
            this.NumMessagesReceivedFrom = numMessagesReceived;
        }
        #endregion
    }
}
