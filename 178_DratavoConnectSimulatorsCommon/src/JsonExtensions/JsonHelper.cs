using System;
using System.Reflection;
using System.Text.Json;
using Serilog;

namespace Dratavo.Connect.Simulators.Common.JsonExtensions;

/// <summary>
/// Reads one property of a JSON object as string, bool, int, double or JsonElement; any other T, a
/// missing property or a mismatched value kind yields defaultValue.
/// </summary>
public class JsonHelper
{
    protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Method uses to get the respective value from the json
    /// based on the provided default value
    /// </summary>
    public static T GetValue<T>(JsonElement jsonElement, string propertyName, T defaultValue = default)
    {

        // TryGetProperty throws InvalidOperationException unless jsonElement is an object, and
        // that call is outside the try block.
        if (jsonElement.TryGetProperty(propertyName, out JsonElement property))
        {
            try
            {
                // Check if T is string and the JSON value is a string
                if (typeof(T) == typeof(string) && property.ValueKind == JsonValueKind.String)
                {
                    return (T)(object)property.GetString();
                }

                // Check if T is bool and the JSON value is a boolean
                if (typeof(T) == typeof(bool))
                {
                    if (property.ValueKind == JsonValueKind.True || property.ValueKind == JsonValueKind.False)
                    {
                        return (T)(object)property.GetBoolean();
                    }
                }

                // Check if T is int and the JSON value is a number
                if (typeof(T) == typeof(int) && property.ValueKind == JsonValueKind.Number)
                {
                    // GetInt32 throws FormatException for 1.5 or 3000000000, so such values fall
                    // through to the catch and return defaultValue.
                    return (T)(object)property.GetInt32();
                }

                // Check if T is double and the JSON value is a number
                if (typeof(T) == typeof(double) && property.ValueKind == JsonValueKind.Number)
                {
                    return (T)(object)property.GetDouble();
                }
                // If T is JsonElement, just return the JsonElement directly
                if (typeof(T) == typeof(JsonElement))
                {
                    // Any value kind, including null, is returned as is.
                    return (T)(object)property;
                }
            }
            catch (Exception)
            {
                // The exception itself is not logged, only this message.
                Log.Error("Error while converting the type of property");
            }

        }

        return defaultValue;
    }
}
