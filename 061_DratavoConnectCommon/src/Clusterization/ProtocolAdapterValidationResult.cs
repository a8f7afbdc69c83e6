using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;

using JetBrains.Annotations;

namespace Dratavo.Connect.Common.Clusterization;

/// <summary>
///     The result of a validation
/// </summary>
[PublicAPI]
public class ProtocolAdapterValidationResult
{
    /// <summary>
    /// Shared options used by Serialize, so all subclasses produce JSON with the same settings.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    ///     A flag to tell if the topic/configuration is valid.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    ///     The information about the error if the topic/configuration is invalid.
    /// </summary>
    public string? ErrorInfo { get; set; }

    /// <summary>
    ///     The type of the Protocol Adapter.
    /// </summary>
    public ComponentType ProtocolAdapterType { get; set; }

    /// <summary>
    /// Serialize is called on the runtime type, so subclass properties such as UseTenantIdPrefix
    /// are included in the output.
    /// </summary>
    public virtual string Serialize() => JsonSerializer.Serialize(this, GetType(), JsonSerializerOptions);
}
