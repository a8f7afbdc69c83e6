using Dratavo.CloudLink.Abstractions.Data;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.CloudLinkIntegration.Serializer;

/// <summary>
/// Hands every closed <see cref="TransportResponse{T}"/> to a <see cref="TransportResponseJsonConverter{T}"/> of the same T.
/// </summary>
internal class TransportResponseJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
        => typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(TransportResponse<>);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        => (JsonConverter)Activator.CreateInstance(typeof(TransportResponseJsonConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()[0]));
}
