using Newtonsoft.Json.Linq;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Runtime;

/// <summary>
/// Represents message sent from runtime during update of the flow
/// </summary>
public class StatusChangeMessage
{
    /// <summary>
    /// Contains information about content type
    /// </summary>
    public string ContentType { get; set; }

    /// <summary>
    /// Contains information about content subtype
    /// </summary>
    public string ContentSubtype { get; set; }

    /// <summary>
    /// Contains target inform schedule for the infor message
    /// </summary>
    public string TargetInform { get; set; }

    /// <summary>
    /// Contains target id of the infom message which can be the id of a flow
    /// </summary>
    public string TargetId { get; set; }

    /// <summary>
    /// Contains target full name
    /// </summary>
    public string TargetFullName { get; set; }

    /// <summary>
    /// Information about source
    /// </summary>
    public object? Source { get; set; }

    /// <summary>
    /// The content of the message
    /// </summary>
    public JObject Content { get; set; }
}
