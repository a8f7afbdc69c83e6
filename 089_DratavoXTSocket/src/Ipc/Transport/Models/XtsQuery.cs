/*
 * A query with an id, the sending process, a request type and optional argument text, serializable
 * to JSON with Newtonsoft.
 */
using Newtonsoft.Json;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Ipc.Enums;

namespace Dratavo.XTSocket.Ipc.Transport.Models;

internal record XtsQuery(string id, ProcessData processData, RequestType type, string? arguments = null)
{
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }
}
