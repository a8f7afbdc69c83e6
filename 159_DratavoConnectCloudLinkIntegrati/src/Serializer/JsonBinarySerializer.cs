using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.NetStandard.Abstractions;
using System;
using System.Text.Json;

namespace Dratavo.Connect.CloudLinkIntegration.Serializer;

/// <summary>
/// A class to serialize and deserialize objects using the JSON serializer.
/// </summary>
public class JsonBinarySerializer : IBinarySerializer
{
    /// <summary>
    /// Only Deserialize uses these options; Serialize uses the default options, so the
    /// transport-response converter applies only when reading.
    /// </summary>
    private readonly JsonSerializerOptions jsonSerializerOptions = new()
    {
        Converters = { new TransportResponseJsonConverterFactory() }
    };

    /// <inheritdoc />
    public byte[] Serialize(object obj)
        => JsonSerializer.SerializeToUtf8Bytes(obj);

    /// <inheritdoc />
    public object Deserialize(Type type, byte[] data)
        => JsonSerializer.Deserialize(data, type, jsonSerializerOptions);
}
