namespace Dratavo.Connect.TransactionEngine.Messages
{
    /// <summary>
    /// The MessageType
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
