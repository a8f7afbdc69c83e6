/*
 * Implements IMessenger as a thin pass-through: both Send and SendAsync forward the content and
 * optional recipient list unchanged to the ITransmitter, so a null list reaches it as null.
 */
using Dratavo.XTSocket.Ipc.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Controller;

internal class MessageController : IMessenger
{
    private ITransmitter transmitter;

    public MessageController(ITransmitter transmitter)
    {
        this.transmitter = transmitter;
    }
    public void Send(string content, List<string> to = null)
    {
        transmitter.SendMessage(content, to);
    }

    public async Task SendAsync(string content, List<string> to = null, CancellationToken cancellationToken = default)
    {
        await transmitter.SendMessageAsync(content, to, cancellationToken).ConfigureAwait(false);
    }
}
