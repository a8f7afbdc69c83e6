using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common;


/// <summary>
/// Settings used by System.Text.Json when serializing objects.
/// </summary>
public static class SerializerSettings
{
    /// <summary>
    /// Null properties are omitted and enums written as their names; the field is mutable and
    /// shared by every caller.
    /// </summary>
    public static JsonSerializerOptions Settings = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
                { 
                    new JsonStringEnumConverter()
                }
    };
}
