/*
 * Reads and writes CA template views polymorphically with System.Text.Json. Read buffers the
 * current JSON value and picks a concrete view type from its integer "authorityType" property.
 * Write emits the runtime type's properties and then appends a "_discriminator" name matching the
 * authority type.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates.Converters;

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

/// <inheritdoc />
/// <summary>
/// Provides custom JSON serialization and deserialization for <see cref="CATemplateView"/> instances,
/// including support for polymorphic types and discriminator property handling.
/// </summary>
public class CATemplateViewJsonConverter : JsonConverter<CATemplateView>
{
    /// <inheritdoc/>
    public override CATemplateView Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Parse errors, a missing or non-integer "authorityType", and a type with no matching case
        // all end in the one exception below, with the cause attached when there is one.
        Exception innerException = null;
        try
        {
            using var jsonDoc = JsonDocument.ParseValue(ref reader);
            var authorityType = jsonDoc.RootElement.GetProperty("authorityType");
            // An integer that matches no case returns nothing here and reaches the throw with a
            // null inner exception.
            switch ((CAType)authorityType.GetInt32())
            {
                case CAType.GenericSCEP:
                    return JsonSerializer.Deserialize<GenericSCEPTemplateView>(jsonDoc);
                case CAType.ADCS:
                    return JsonSerializer.Deserialize<AdcsTemplateView>(jsonDoc);
                case CAType.EJBCA:
                    return JsonSerializer.Deserialize<EjbcaTemplateView>(jsonDoc);
            }
        }
        catch (Exception e)
        {
            innerException = e;
        }

        throw new Exception("Failed to deserialize CATemplateView", innerException);
    }

    /// <inheritdoc/>
    public override void Write(Utf8JsonWriter writer, CATemplateView value, JsonSerializerOptions options)
    {
        // Serializing as object uses the runtime subtype, so derived properties are written too.
        using (var jsonDoc = JsonSerializer.SerializeToDocument<object>(value, options))
        {
            writer.WriteStartObject();
            foreach (var property in jsonDoc.RootElement.EnumerateObject())
            {
                property.WriteTo(writer);
            }

            var discriminator = value.AuthorityType switch
            {
                CAType.GenericSCEP => nameof(GenericSCEPTemplateView),
                CAType.ADCS => nameof(AdcsTemplateView),
                CAType.EJBCA => nameof(EjbcaTemplateView),
                _ => null
            };

            // An authority type outside the three cases writes a null discriminator.
            writer.WriteString("_discriminator", discriminator);
            writer.WriteEndObject();
        }
    }
}
