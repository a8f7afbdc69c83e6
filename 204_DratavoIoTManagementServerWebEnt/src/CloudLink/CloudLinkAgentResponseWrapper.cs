/*
 * Wraps any result under a PascalCase Result key; because the type is object, the serializer
 * decides the shape.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

public class CloudLinkAgentResponseWrapper
{
    [JsonProperty("Result")]
    [JsonPropertyName("Result")]
    public object? Result { get; set; }
}
