/*
 * Shared System.Text.Json options that leave out null properties when writing and handle enums as
 * their names, not numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common;

public static class SerializerSettings
{
    public static JsonSerializerOptions Settings = new JsonSerializerOptions
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    };
}
