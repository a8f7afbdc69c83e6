
namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Encapsulates an instance of message filter. The filter can process any
    /// incoming message before the rest application layer will handle it. If
    /// the filter processes the message the rest message processing will be skipped.
    /// </summary>
    public interface IMessageFilter
    {
        /// <summary>
        /// Requests the filter to process the message by filter. If function
        /// returns false the processing of the message will continue and the
        /// message will be sent to the application layer.
        /// </summary>
        bool Process(Message message);
    }
}
