/*
 * Holds the device-group side of a stored property, one string value serialized under one key by
 * both libraries.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class StoredPropertyDeviceGroupAttributeView
{
    [JsonProperty("ambiguityResolutionValue")]
    [JsonPropertyName("ambiguityResolutionValue")]
    public string AmbiguityResolutionValue { get; set; }
}
