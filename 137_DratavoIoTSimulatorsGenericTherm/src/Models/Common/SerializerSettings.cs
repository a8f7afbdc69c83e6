/*
 * Holds one shared options object that omits null properties when writing and reads and writes
 * enums by name; every FromJson and ToJson in these models uses it, and System.Text.Json makes it
 * read-only after first use.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Common
{
    public static class SerializerSettings
    {
        public static JsonSerializerOptions Settings = new JsonSerializerOptions()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() },
        };
    }
}
