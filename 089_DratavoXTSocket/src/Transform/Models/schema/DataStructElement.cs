/*
 * Converts a DataStruct into a JSON-serializable tree: arrays recurse into one nested element,
 * objects become a name-keyed map of FeatureElement copies, and every other return type keeps only
 * ReturnType.
 */
using System.Collections.Immutable;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.XTSocket.Transform.enums;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Transform.models.schema;

internal class DataStructElement
{
    public DataStructElement(DataStruct dataStruct)
    {
        Copy(dataStruct);
    }

    /// <summary>
    /// Set only when ReturnType is ARRAY; otherwise null and omitted from the JSON.
    /// </summary>
    [JsonProperty("item", NullValueHandling = NullValueHandling.Ignore)]
    public DataStructElement ArrayItem;

    /// <summary>
    /// Set only when ReturnType is OBJECT; otherwise null and omitted from the JSON.
    /// </summary>
    [JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, FeatureElement> ObjectItems;

    [JsonProperty("returnType")]
    [JsonConverter(typeof(StringEnumConverter))]
    public ReturnType ReturnType;

    private void Copy(DataStruct dataType)
    {
        Log.D("DataStructElement", "Copy");
        ReturnType = dataType.ReturnType;
        switch (ReturnType)
        {
            case ReturnType.ARRAY:
                // Recurses once per nesting level, so an array of arrays becomes a chain of
                // elements.
                ArrayItem = new DataStructElement(dataType.ArrayItem!);
                break;
            case ReturnType.OBJECT:
                // DistinctBy keeps the first entry for each Name, so ToDictionary never meets a
                // duplicate key.
                ObjectItems = dataType.ObjectItems.DistinctBy(it => it.Name).ToDictionary(it => it.Name,
                    it =>
                    {
                        var e = new FeatureElement(it);
                        e.FeatureType = null;
                        return e;
                    });
                break;
            default:
                break;
        }
    }
}
