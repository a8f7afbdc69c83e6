using System;
using System.Text.Json;

namespace Dratavo.IoT.Simulators.Common.JsonExtensions
{
    /// <summary>
    /// Reads typed values from a JsonElement, falling back to a default instead of throwing.
    /// </summary>
    public class JsonHelper
    {

        /// <summary>
        /// Logger tagged with JsonHelper as its source context.
        /// </summary>
        protected static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Method to detect the correct value from json with default type as return value from the method.
        /// </summary>
        /// <typeparam name="T">        default type</typeparam>
        /// <param name="jsonElement">  json element</param>
        /// <param name="propertyName"> property name from json</param>
        /// <param name="defaultValue"> default value returned when the property is missing or cannot be converted</param>
        /// <returns>                   returns the value as default type T</returns>
        public static T? GetValue<T>(JsonElement jsonElement, string propertyName, T? defaultValue = default)
        {
            // A missing property or a non-object element returns defaultValue; TryGetProperty
            // throws if jsonElement is not an object, and that is outside the try.
            if (jsonElement.TryGetProperty(propertyName, out JsonElement propertyValue))
            {
                try
                {
                    // A string is returned only when the JSON value is a string; a number for a
                    // string T falls through to the default.
                    if (typeof(T) == typeof(string) && propertyValue.ValueKind == JsonValueKind.String)
                    {
                        return (T)(object)propertyValue.GetString();
                    }
                    else if (typeof(T) == typeof(bool))
                    {
                        // Only literal true and false count; "true" as a string gives the default.
                        if (propertyValue.ValueKind == JsonValueKind.True || propertyValue.ValueKind == JsonValueKind.False)
                        {
                            return (T)(object)propertyValue.GetBoolean();
                        }
                    }
                    else if (typeof(T) == typeof(int) && propertyValue.ValueKind == JsonValueKind.Number)
                    {
                        // GetInt32 throws for fractions or values beyond int range, e.g. 3.5 or
                        // 3000000000, which lands in the catch and yields the default.
                        return (T)(object)propertyValue.GetInt32();
                    }
                    else if (typeof(T) == typeof(double) && propertyValue.ValueKind == JsonValueKind.Number)
                    {
                        return (T)(object)propertyValue.GetDouble();
                    }
                    else if (typeof(T) == typeof(JsonElement))
                    {
                        // JsonElement is returned as-is, of any kind, including null.
                        return (T)(object)propertyValue;
                    }
                }
                catch (Exception)
                {
                    // Conversion failures are logged without the property name or value, then the
                    // default is returned.
                    Log.Error("Error while converting the type of property");
                }
            }

            // Reached for missing properties, mismatched kinds, unsupported T such as long, and
            // caught failures alike, so callers cannot tell these apart.
            return defaultValue;
        }
    }
}
