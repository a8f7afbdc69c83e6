using System.Text.Json.Serialization;

using JetBrains.Annotations;

namespace Dratavo.Connect.Common.Clusterization;

/// <summary>
/// REST adapter result, adding which API instances could not be reached.
/// </summary>
[PublicAPI]
public class RestProtocolAdapterValidationResult : ProtocolAdapterValidationResult
{
    /// <summary>
    ///     A dictionary of API IDs to unreachable API instances.
    /// </summary>
    public Dictionary<string, IList<string>>? UnreachableApiInstancesByApiIds { get; set; }
}
