namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// Represents a custom implementation for long-running response settings.
    /// This class includes properties for event message, alert result, success, and failure IDs.
    /// </summary>
    public class CustomLongRunningResponse
    {
        /// <summary>
        /// The identifier for the message/event.
        /// </summary>
        public string EventMessageId { get; set; }
        /// <summary>
        /// The identifier for the alert result.
        /// </summary>
        public string AlertResultMessageId { get; set; }
        /// <summary>
        /// The identifier for the success result.
        /// </summary>
        public string SuccessId { get; set; }
        /// <summary>
        /// The identifier for the failure result.
        /// </summary>
        public string FailureId { get; set; }
    }
}
