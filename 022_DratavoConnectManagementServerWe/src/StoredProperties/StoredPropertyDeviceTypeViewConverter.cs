/*
 * Reads and writes StoredPropertyDeviceTypeView polymorphically with System.Text.Json, using a
 * "type" field that holds the concrete class name. Read finds the class in a map built from the
 * base type's KnownType attributes, and Write appends the runtime class name.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

public class StoredPropertyDeviceTypeViewConverter : JsonConverter<StoredPropertyDeviceTypeView>
{
    /// <summary>
    /// Keyed by simple class name, so KnownType(typeof(X)) maps "X" to X. Two known types with the
    /// same Name would make ToDictionary throw.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Type> TypeMap = typeof(StoredPropertyDeviceTypeView)
        .GetCustomAttributes<KnownTypeAttribute>()
        .ToDictionary(a => a.Type.Name, a => a.Type);

    public override StoredPropertyDeviceTypeView Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        Exception? innerEx = null;
        try
        {
            using var jsonDocument = JsonDocument.ParseValue(ref reader);
            // Throws if "type" is missing; the catch below wraps that failure.
            var typeElement = jsonDocument.RootElement.GetProperty("type");
            var typeDiscriminator = typeElement.GetString() ?? string.Empty;
            if (!TypeMap.TryGetValue(typeDiscriminator, out var concreteType))
            {
                // An unknown discriminator, or a null one (which becomes an empty string), falls
                // back to this class.
                concreteType = typeof(StoredPropertyDeviceTypeViaActionView);
            }
            // Passing null options means the caller's naming policy and converters don't apply to
            // the concrete type.
            return (StoredPropertyDeviceTypeView)JsonSerializer.Deserialize(
                jsonDocument.RootElement.GetRawText(),
                concreteType,
                options: null)!;
        }
        catch (Exception ex)
        {
            innerEx = ex;
        }

        throw new Exception("Failed to deserialize the stored property relation.", innerEx);
    }

    public override void Write(
        Utf8JsonWriter writer,
        StoredPropertyDeviceTypeView value,
        JsonSerializerOptions options)
    {
        try
        {
            // Serializing as object uses the runtime type, so the derived properties are included.
            using var doc = JsonSerializer.SerializeToDocument<object>(value, options);
            writer.WriteStartObject();
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                prop.WriteTo(writer);
            }
            writer.WriteString("type", value.GetType().Name);
            writer.WriteEndObject();
        }
        catch (Exception ex)
        {
            throw new Exception("Failed to serialize the stored property relation.", ex);
        }
    }
}
