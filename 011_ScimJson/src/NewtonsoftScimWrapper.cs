using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ScimJson;

/// <summary>
/// This is a wrapper for the Newtonsoft.JSON library.
/// </summary>
public static class NewtonsoftScimWrapper
{
    /// <summary>
    /// Creates a dictionary holding the given value as a JSON token under the given key.
    /// </summary>
    public static Dictionary<string, JToken> ToJTokenDictionary<T>(string key, T value) =>
        new() { [key] = JToken.FromObject(value) };

    /// <summary>
    /// Reads the value stored under the given key and converts it to the requested type.
    /// </summary>
    public static bool TryGetValueFromJTokenDictionary<T>(
        IDictionary<string, JToken> dictionary, string key, out T output)
    {
        if (!dictionary.TryGetValue(key, out var value))
        {
            // A missing key returns false with output set to default rather than throwing.
            output = default!;
            return false;
        }

        // The key may be present with a JSON null token; ToObject then yields null or default, yet
        // the method still returns true, so true means only that the key was found.
        output = value.ToObject<T>()!;
        return true;
    }

    /// <summary>
    /// Serializes the given object to JSON.
    /// </summary>
    public static string Serialize<T>(T input) => JsonConvert.SerializeObject(input);

    /// <summary>
    /// Deserializes the given JSON into the requested type.
    /// </summary>
    public static T? Deserialize<T>(string input) => JsonConvert.DeserializeObject<T>(input);
}
