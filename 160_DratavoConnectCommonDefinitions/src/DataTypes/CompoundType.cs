/*
 * Abstract base for values whose fields are set by name from strings: the set-only indexer
 * forwards to SetProperty, GetPropertyType reports a field's kind, and ToJson builds on
 * ToJsonObject, which uses System.Text.Json and writes each of the four listed subclasses with its
 * own properties.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.Common.Definitions.DataTypes;

[JsonDerivedType(typeof(FileStoreType))]
[JsonDerivedType(typeof(FileType))]
[JsonDerivedType(typeof(GeoLocation))]
[JsonDerivedType(typeof(DataFileType))]
public abstract class CompoundType
{
    public string this[string property] { set => this.SetProperty(property, value); }
    public abstract bool GetPropertyType(string property, out PropertyType propertyType);
    protected abstract void SetProperty(string property, string value);

    public virtual JsonObject ToJsonObject()
    {
        return JsonSerializer.SerializeToNode(this).AsObject();
    }
    
    public virtual string ToJson()
    {
        return ToJsonObject().ToJsonString();
    }
}
