using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Eventing Interface for XTSocket events published within the same Secured Domain
    /// </summary>
    /// <remarks>
    /// Events are received by consumers via XTSResponse objects.
    /// Control data (from, type) is in the RPC envelope, not in the event.
    ///
    /// Topic/key structure: any non-empty string (e.g. "app.smsReceived").
    /// Consumers subscribe by full topic/key; there is no single-segment feature + single-segment topic form.
    /// </remarks>
    public interface IEvent
    {
        /// <summary>
        /// Send an event with a key and data
        /// </summary>
        /// <example>
        /// socket.Events.Send("app.smsReceived", "{sender: '+1234', message: 'hello'}");
        /// </example>
        /// <param name="key">Event topic (e.g. app.smsReceived)</param>
        /// <param name="data">Data to send to the communication interface</param>
        void Send(string key, object data);
        /// <summary>
        /// Takes the same topic rules as Send: the full, non-empty topic string.
        /// </summary>
        Task SendAsync(string key, object data, CancellationToken cancellationToken = default);
    }
}
