/*
 * Caller-side RPC surface. Each operation is asynchronous, takes a CancellationToken and yields an
 * XTSResponse. Every RequestType member except DisconnectAck has a method here, with Message
 * served by SendMessage; DisconnectAck appears instead on IAcknowledgementHandler.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Models;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest
{
    internal interface IRequestClient
    {
        Task<XTSResponse> ConnectAck(CancellationToken token);
        Task<XTSResponse> GetSchema(CancellationToken token);
        /// <summary>
        /// Takes a list of subscription keys as strings.
        /// </summary>
        Task<XTSResponse> Subscribe(List<string> values, CancellationToken token);
        /// <summary>
        /// GetInfo and RequestData both take a list of Request objects.
        /// </summary>
        Task<XTSResponse> GetInfo(List<Request> attributes, CancellationToken token);
        Task<XTSResponse> RequestData(List<Request> requests, CancellationToken token);
        Task<XTSResponse> SendMessage(string content, CancellationToken token);
        Task<XTSResponse> UnregisterCallback(CancellationToken token);
        /// <summary>
        /// Init takes its parameters as a JObject.
        /// </summary>
        Task<XTSResponse> Init(JObject parameters, CancellationToken token);
        Task<XTSResponse> IsValidationEnabled(CancellationToken token);
        Task<XTSResponse> GetSocketVersion(CancellationToken token);
        Task<XTSResponse> GetMetadata(CancellationToken token);
    }
}
