/*
 * Shared message fields, serialized under the short JSON names id and func.
 */
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models
{
    class BaseRpcMsg
    {
        [JsonProperty("id")]
        public long id;
        [JsonProperty("func")]
        public string function = "";
    }
}
