/*
 * Exception that carries a numeric XTSStatus code and a type name and can be turned into JSON.
 * Only the three opted-in fields are serialized, and FromJSON rebuilds a plain XTSException by
 * passing them to the constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Common.Error;

[JsonObject(MemberSerialization.OptIn)]
public class XTSException : Exception
{
    [JsonProperty]
    public readonly string message;
    [JsonProperty]
    public readonly long status;
    [JsonProperty]
    public readonly string type;

    public long Status => status;

    [JsonConstructor]
    public XTSException(string message, XTSStatus status = XTSStatus.FAILURE, string? type = null) : base(message)
    {
        this.message = message;
        this.status = (int)status;
        // When no type is given, the runtime class name is stored, so a subclass reports its own
        // name.
        this.type = type ?? GetType().FullName ?? string.Empty;
    }

    public string ToJSON()
    {
        return JsonConvert.SerializeObject(this);
    }

    public static XTSException FromJSON(string json)
    {
        return JsonConvert.DeserializeObject<XTSException>(json);
    }
}
