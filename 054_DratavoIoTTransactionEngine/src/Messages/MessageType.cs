namespace Dratavo.IoT.TransactionEngine.Messages
{
    /// <summary>
    /// All possible message types.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Message from Management Server
        /// </summary>
        MSMessage,

        /// <summary>
        /// Message from Protocol Adapter
        /// </summary>
        PAMessage
    }
}
