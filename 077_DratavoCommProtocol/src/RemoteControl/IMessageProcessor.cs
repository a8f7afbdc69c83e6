
namespace Dratavo.Comm.Protocol.RemoteControl
{
    /// <summary>
    /// Represents a handler for messages processed by RC protocol.
    /// </summary>
    public interface IMessageProcessor
    {
        /// <summary>
        /// Processes the poacket message
        /// </summary>
        /// <param name="message">Message to be processed</param>
        void Process(PocketMessage message);
    }
}
