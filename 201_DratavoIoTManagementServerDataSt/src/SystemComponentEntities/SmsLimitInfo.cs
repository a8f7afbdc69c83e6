namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// This table will store the JSON string of the SmsLimitInfo object retrieved from
    /// the SMS Relay
    /// As the name implies each execution stores the relay current limit info, at this point we just need the most recent
    /// information to display, however, we could keep this table as a source of historical data.
    /// </summary>
    public class SmsLimitInfo : IDatabaseEntity
    {
        /// <summary>
        /// Primary key
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// JSON string of the entire structure holding the SMS relay current limit info
        /// </summary>
        public string SmsLimitJsonInfo { get; set; }
    }
}
