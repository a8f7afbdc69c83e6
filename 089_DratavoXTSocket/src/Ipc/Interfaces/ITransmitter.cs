using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Combined interface for backward compatibility.
    /// Prefer using IMessenger or IEvent directly for better separation of concerns.
    /// </summary>
    /// <remarks>
    /// ITransmitter combines both messaging and eventing capabilities.
    /// It is maintained for backward compatibility with existing code.
    /// New code should use IMessenger for messaging or IEvent for events.
    /// </remarks>
    public interface ITransmitter
    {
        /// <summary>
        /// Send an event with a key and data
        /// </summary>
        /// <example>
        /// socket.SendEvent('inactive', 'Userstatus:inactive');
        /// </example>
        /// <param name="key">Event topic (e.g. app.smsReceived)</param>
        /// <param name="data">Data to send to the communication interface</param>
        void SendEvent(string key, object data);
        /// <summary>
        /// Async counterpart of SendEvent; it keeps the same key and data rules.
        /// </summary>
        Task SendEventAsync(string key, object data, CancellationToken cancellationToken = default);

        /// <summary>
        /// Send a message for all connections
        /// </summary>
        /// <param name="content">Message to be sent - Can be arbitrary string per application</param>
        /// <param name="to">List of protocol:id, xts services will send message only to those connections (starting with 'xts:processId'):</param>
        void SendMessage(string content, List<string> to = null);
        /// <summary>
        /// A null recipient list sends the message to all connections.
        /// </summary>
        Task SendMessageAsync(string content, List<string> to = null, CancellationToken cancellationToken = default);
    }
}
