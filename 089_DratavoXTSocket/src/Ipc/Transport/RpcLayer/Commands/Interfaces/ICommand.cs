/*
 * One RPC operation, identified by its RequestType so a factory can select it.
 */
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces
{
    internal interface ICommand
    {
        RequestType GetRequestType();
        /// <summary>
        /// Receives the raw argument string and the requesting Consumer and produces an
        /// XTSResponse.
        /// </summary>
        Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer);
    }
}
