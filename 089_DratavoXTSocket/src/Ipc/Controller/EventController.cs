/*
 * Forwards events to the transmitter unchanged, with a blocking Send and an awaitable SendAsync
 * that passes the cancellation token through.
 */
using System.Threading;
using Dratavo.XTSocket.Ipc.Interfaces;

namespace Dratavo.XTSocket.Ipc.Controller
{
    class EventController : IEvent
    {
        private readonly ITransmitter transmitter;

        public EventController(ITransmitter transmitter)
        {
            this.transmitter = transmitter;
        }

        public void Send(string key, object data)
        {
            transmitter.SendEvent(key, data);
        }

        public async Task SendAsync(string key, object data, CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) means the continuation does not return to the caller's
            // captured context.
            await transmitter.SendEventAsync(key, data, cancellationToken).ConfigureAwait(false);
        }
    }
}
