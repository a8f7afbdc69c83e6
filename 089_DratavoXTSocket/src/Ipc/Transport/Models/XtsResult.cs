/*
 * Answer to a query, matched by queryId, carrying process data and response text, serializable to
 * JSON.
 */
using Newtonsoft.Json;
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Ipc.Transport.Models;

internal record XtsResult(string queryId, ProcessData processData, string response)
{
    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }
}
