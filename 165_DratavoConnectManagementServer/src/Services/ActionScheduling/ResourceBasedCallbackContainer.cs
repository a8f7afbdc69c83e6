namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Holds a resource id and the amount of its capacity that was consumed. Both values can be
    /// changed.
    /// </summary>
    internal class ResourceBasedCallbackContainer
    {
        /// <summary>
        /// Action scheduling resource identifier.
        /// </summary>
        public ActionSchedulingResourceIds ResourceId { get; set; }

        /// <summary>
        /// Consumed resource capacity value.
        /// </summary>
        public int ConsumedCapacity { get; set; }
    }
}
