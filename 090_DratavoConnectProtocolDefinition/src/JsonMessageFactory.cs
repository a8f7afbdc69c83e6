/*
 * Turns each message definition into a blank JSON template and hands out deep copies of it by
 * message id. Build walks a message's segments, objects and datapoints, and ExpandToken maps each
 * data type to a JSON shape, recursing through structs and dictionaries. Templates for simple
 * property types are serialized once per type and cached. Build(List) must run before any lookup,
 * because the id map is created there.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.ProtocolDefinitions.Loader;

public sealed class JsonMessageFactory
{
    /// <summary>
    /// Maps message id to its finished template. It stays null until Build(List) runs, so
    /// TryGetMessageCopy and MessageExists depend on that call coming first.
    /// </summary>
    private Dictionary<string, JsonObject> jsons;

    /// <summary>
    /// Per-type cache of serialized templates, filled on first use. A type whose template
    /// serializes to null is cached as null too, so it is not serialized again.
    /// </summary>
    private Dictionary<PropertyType, JsonObject?> compoundTypeTemplateStore;

    public JsonMessageFactory()
    {
        compoundTypeTemplateStore = new Dictionary<PropertyType, JsonObject?>();
    }

    public void Build(List<MessageCollection> messages)
    {
        // The map is replaced on every call, so a second Build drops the templates from the first.
        // Dictionary.Add throws ArgumentException if two messages share an id.
        jsons = new Dictionary<string, JsonObject>();
        foreach (var message in messages)
        {
            var token = Build(message);
            jsons.Add(message.id, token);
        }
    }

    public bool TryGetMessageCopy(string id, out JsonObject token)
    {
        token = null;
        if (!jsons.TryGetValue(id, out var value))
        {
            return false;
        }

        // Callers get a deep clone, so they can fill in values without altering the stored
        // template that later requests copy.
        token = value.DeepClone() as JsonObject;
        return true;
    }

    public bool MessageExists(string id)
    {
        return jsons.ContainsKey(id);
    }

    private JsonObject Build(MessageCollection message)
    {
        var token = new JsonObject();
        foreach (var segment in message.Segments.Values)
            token.Add(segment.id, Build(segment.type));

        foreach (var dict in message.Objects.Values)
            token.Add(dict.id, Build(dict));

        foreach (var datapoint in message.Datapoints.Values)
            ExpandToken(token, datapoint.id, datapoint.DataType);

        return token;
    }

    private JsonObject Build(IStructDataType datatype)
    {
        var token = new JsonObject();
        foreach (var property in datatype.Properties)
            ExpandToken(token, property.Name, property);
        return token;
    }

    private JsonObject Build(IDictionaryDataType datatype)
    {
        var token = new JsonObject();
        ExpandToken(token, datatype.KeyDataType.Name, datatype.KeyDataType);
        ExpandToken(token, datatype.ValueDataType.Name, datatype.ValueDataType);
        return token;
    }

    /// <summary>
    /// Simple types get a cloned template, arrays an empty JsonArray, and structs and dictionaries
    /// a nested object. Any other data type adds no key. JsonObject.Add throws if the key is
    /// already present.
    /// </summary>
    private void ExpandToken(JsonObject token, string key, IDataType type)
    {
        if (type is ISimpleDataType simple)
            token.Add(key, Build(simple.PropertyType));
        else if (type is IArrayDataType)
            token.Add(key, new JsonArray());
        else if (type is IStructDataType struc)
            token.Add(key, Build(struc));
        else if (type is IDictionaryDataType dict)
            token.Add(key, Build(dict));
    }

    private JsonObject? Build(PropertyType type)
    {
        if (!compoundTypeTemplateStore.TryGetValue(type, out var compoundTypeTemplate))
        {
            compoundTypeTemplate = (JsonObject?)JsonSerializer.SerializeToNode(CompoundDataType.GetCompoundTypeTemplate(type));
            compoundTypeTemplateStore[type] = compoundTypeTemplate;
        }

        // A JsonNode can have only one parent, so the cached node is cloned rather than added
        // directly. A null template yields null, which is stored as a JSON null value.
        return compoundTypeTemplate?.DeepClone()?.AsObject();
    }
}
