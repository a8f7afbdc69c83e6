/*
 * Handles a disconnect acknowledgement for one Consumer.
 */
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces
{
    internal interface IAcknowledgementHandler
    {
        void DisconnectAck(Consumer consumer);
    }
}
