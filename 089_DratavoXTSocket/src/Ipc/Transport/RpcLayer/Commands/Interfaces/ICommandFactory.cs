/*
 * Resolves the ICommand that handles a given RequestType.
 */
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces
{
    internal interface ICommandFactory
    {
        ICommand GetCommand(RequestType requestType);
    }
}
