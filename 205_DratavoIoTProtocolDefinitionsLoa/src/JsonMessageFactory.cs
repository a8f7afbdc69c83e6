/*
 * Turns message definitions into JSON skeletons and hands out copies of them by message id. Build
 * walks each message once, nests an object per segment and per object, expands each datapoint by
 * its data type, and stores the result by message id. Simple types are filled from compound-type
 * templates that are serialized once per property type and cached; arrays start empty, and struct
 * and dictionary types recurse. Build must run before TryGetMessageCopy or MessageExists, because
 * both read the map it fills.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine.Models.Data;

namespace Dratavo.IoT.ProtocolDefinitions.Loader;

public sealed class JsonMessageFactory
{
    /// <summary>
    /// Maps message id to skeleton; each Build call replaces the whole map.
    /// </summary>
    private Dictionary<string, JsonObject> jsons;

    /// <summary>
    /// Holds the serialized template for each property type, shared by all messages and kept across
    /// Build calls.
    /// </summary>
    private Dictionary<PropertyType, JsonObject> compoundTypeTemplateStore;

    public JsonMessageFactory()
    {
        compoundTypeTemplateStore = new Dictionary<PropertyType, JsonObject>();
    }

    public void Build(List<MessageCollection> messages)
    {
        jsons = new();
        foreach (var m in messages)
        {
            var json = Build(m);
            // Dictionary.Add throws on a repeated message id, so the ids in the list must be
            // distinct.
            jsons.Add(m.id, json);
        }
    }

    public bool TryGetMessageCopy(string id, out JsonObject? token)
    {
        token = null;
        if (!jsons.TryGetValue(id, out var message))
        {
            return false;
        }

        // Each lookup gets its own deep clone, so callers can fill in values without changing the
        // stored skeleton.
        token = message.DeepClone() as JsonObject;
        return true;
    }

    public bool MessageExists(string id)
    {
        return jsons.ContainsKey(id);
    }

    /// <summary>
    /// Segments, objects and datapoints all go into one JsonObject, so an id repeated across the
    /// three groups makes JsonObject.Add throw.
    /// </summary>
    private JsonObject Build(MessageCollection message)
    {
        JsonObject token = new();
        foreach (var s in message.Segments.Values)
        {
            token.Add(s.id, Build(s.type));
        }

        foreach (var s in message.Objects.Values)
        {
            token.Add(s.id, Build(s));
        }

        foreach (var s in message.Datapoints.Values)
        {
            ExpandToken(token, s.id, s.DataType);
        }

        return token;
    }

    private JsonObject Build(IStructDataType datatype)
    {
        JsonObject token = new();
        foreach (var i in datatype.Properties)
        {
            ExpandToken(token, i.Name , i);
        }

        return token;
    }

    private JsonObject Build(IDictionaryDataType datatype)
    {
        JsonObject token = new();
        ExpandToken(token, datatype.KeyDataType.Name, datatype.KeyDataType);
        // The key entry is stored under the key type's name and the value entry under the value
        // type's name.
        ExpandToken(token, datatype.ValueDataType.Name, datatype.ValueDataType);
        return token;
    }

    /// <summary>
    /// Expand a type by populating token based on the type
    /// </summary>
    /// <param name="key">key is the name appear in json; Note that Name is identity regardless of Label</param>
    /// <param name="type"> type of element </param>
    private void ExpandToken(JsonObject token, string key, IDataType type)
    {
        if (type is ISimpleDataType simple)
        {
            token.Add(key, Build(simple.PropertyType));
        }
        else if (type is IArrayDataType array)
        {
            // An array starts empty whatever its element type is.
            token.Add(key, new JsonArray());
        }
        else if (type is IStructDataType structured)
        {
            token.Add(key, Build(structured));
        }
        else if (type is IDictionaryDataType dictionary)
        {
            token.Add(key, Build(dictionary));
        }
    }

    private JsonObject Build(PropertyType type)
    {
        if (!compoundTypeTemplateStore.TryGetValue(type, out var token))
        {
            token = (JsonObject)JsonSerializer.SerializeToNode(CompoundDataType.GetCompoundTypeTemplate(type));
            compoundTypeTemplateStore[type] = token;
        }

        // A JsonNode can have only one parent, so adding the cached node itself to a second object
        // would throw; the clone also keeps caller edits out of the cache.
        return token?.DeepClone()?.AsObject();
    }
}
