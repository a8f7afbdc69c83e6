using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Encryption;

/// <summary>
/// Selects Argon2id memory parameters. Needed to define more memory-stingy strategy on the server side
/// to fit into the system profile memory restriction.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum Argon2idSecurityStrategy
{
    /// <summary>
    /// Serialized by name through JsonStringEnumConverter. Renaming a member breaks stored JSON;
    /// reordering does not.
    /// </summary>
    MemoryConstrained,
    LowMemory,
    Balanced,
    HighMemory,
}
