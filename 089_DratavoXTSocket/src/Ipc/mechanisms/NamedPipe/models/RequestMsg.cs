/*
 * Request message that adds named inputs, serialized as inp and empty by default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models
{
    class RequestMsg : BaseRpcMsg
    {
        [JsonProperty("inp")]
        public Dictionary<string, object?> inputs = new();
    }
}
