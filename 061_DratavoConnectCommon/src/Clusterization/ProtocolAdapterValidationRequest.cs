using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Clusterization;

/// <summary>
///     The request to be sent to the PA workflow to perform topic validation.
/// </summary>
public class ProtocolAdapterValidationRequest
{
    /// <summary>
    ///     List of actions to be started by the PA in order to initialize it for testing
    /// </summary>
    [JsonPropertyName("InitActions")]
    public List<JsonObject> InitActions { get; set; }
}
