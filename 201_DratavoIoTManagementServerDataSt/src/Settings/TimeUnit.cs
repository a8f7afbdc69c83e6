namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    /// <summary>
    /// Members take implicit values 0, 1 and 2, so reordering them changes their numbers.
    /// </summary>
    public enum TimeUnit
    {
        /// <summary>
        ///  days selection of collection time unit
        /// </summary>
        Days,

        /// <summary>
        ///  Weeks selection of collection time unit
        /// </summary>
        Weeks,

        /// <summary>
        /// Months selection of collection time unit
        /// </summary>
        Months
    }
}
