using System;
using System.Text.Json;
using System.Text.Json.Serialization;

using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;


namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters
{
    /// <summary>
    /// Custom JSON converter for <see cref="CATemplateView"/>.
    /// </summary>
    public class CATemplateViewJsonConverter : JsonConverter<CATemplateView>
    {
        /// <summary>
        /// Deserializes the json to <see cref="CATemplateView"/>.
        /// </summary>
        /// <param name="reader"> The json reader </param>
        /// <param name="typeToConvert"> The type to convert</param>
        /// <param name="options"> The json serializer options</param>
        /// <returns> The deserialized object</returns>
        /// <exception cref="Exception"> the exception</exception>
        public override CATemplateView Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Holds any parse failure so that every failed path ends in the same wrapping
            // exception below.
            Exception innerException = null;

            try
            {
                using var doc = JsonDocument.ParseValue(ref reader);

                // GetProperty throws when "authorityType" is missing; that is caught and rethrown
                // as the wrapped exception.
                var authorityTypeElement = doc.RootElement.GetProperty("authorityType");

                // authorityType must be a JSON number; a string value makes GetInt32 throw. An
                // unlisted value falls out of the switch and ends in the throw below.
                switch ((CAType)authorityTypeElement.GetInt32())
                {
                    case CAType.Generic_SCEP:
                        {
                            // The caller's options are not passed on, so the concrete type is read
                            // with default serializer settings; this also keeps the call from
                            // re-entering this converter.
                            return JsonSerializer.Deserialize<GenericSCEPTemplateView>(doc);
                        }
                    case CAType.ADCS:
                        {
                            return JsonSerializer.Deserialize<AdcsTemplateView>(doc);
                        }
                    case CAType.EJBCA:
                        {
                            return JsonSerializer.Deserialize<EjbcaTemplateView>(doc);
                        }
                }
            }
            catch (Exception ex)
            {
                innerException = ex;
            }

            throw new Exception("Failed to deserialize CATemplateView", innerException);
        }

        /// <summary>
        /// Serializes the <see cref="CATemplateView"/> to json.
        /// </summary>
        /// <param name="writer"> The json writer</param>
        /// <param name="value"> The object to write</param>
        /// <param name="options"> The json serializer options</param>
        public override void Write(Utf8JsonWriter writer, CATemplateView value, JsonSerializerOptions options)
        {
            // Serialized by runtime type so the derived properties are included, not only the base
            // class ones.
            using var doc = JsonSerializer.SerializeToDocument(value, value.GetType(), options);

            writer.WriteStartObject();

            foreach (var property in doc.RootElement.EnumerateObject())
            {
                property.WriteTo(writer);
            }

            // An unrecognized authority type writes "_discriminator" as JSON null.
            string typeName = value.AuthorityType switch
            {
                CAType.Generic_SCEP => nameof(GenericSCEPTemplateView),
                CAType.ADCS => nameof(AdcsTemplateView),
                CAType.EJBCA => nameof(EjbcaTemplateView),
                _ => null
            };

            // Written after the copied properties; Read ignores this field and picks the type from
            // "authorityType".
            writer.WriteString("_discriminator", typeName);

            writer.WriteEndObject();
        }
    }
}
