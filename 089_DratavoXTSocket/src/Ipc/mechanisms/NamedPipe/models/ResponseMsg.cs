/*
 * Response message that adds the call's result, serialized as out.
 */
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models
{
    class ResponseMsg : BaseRpcMsg
    {
        [JsonProperty("out")]
        public object? output;
    }
}
