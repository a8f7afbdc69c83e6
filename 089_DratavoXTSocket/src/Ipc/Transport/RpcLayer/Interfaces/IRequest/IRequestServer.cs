/*
 * Handler-side counterpart of IRequestClient. It has the same 11 operations and payloads, but each
 * method receives the requesting Consumer in place of a cancellation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Models;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest
{

    internal interface IRequestServer
    {
        /// <summary>
        /// ConnectAck needs only the Consumer.
        /// </summary>
        Task<XTSResponse> ConnectAck(Consumer consumer);
        Task<XTSResponse> GetSchema(Consumer consumer);
        /// <summary>
        /// The Consumer identifies who subscribes to the given keys.
        /// </summary>
        Task<XTSResponse> Subscribe(List<string> values, Consumer consumer);
        Task<XTSResponse> GetInfo(List<Request> attributes, Consumer consumer);
        Task<XTSResponse> RequestData(List<Request> requests, Consumer consumer);
        Task<XTSResponse> SendMessage(string content, Consumer consumer);
        Task<XTSResponse> UnregisterCallback(Consumer consumer);
        Task<XTSResponse> Init(JObject parameters, Consumer consumer);
        Task<XTSResponse> IsValidationEnabled(Consumer consumer);
        Task<XTSResponse> GetSocketVersion(Consumer consumer);
        Task<XTSResponse> GetMetadata(Consumer consumer);
    }
}
