/*
 * Web-facing copy of a profile property detail, holding its name, long name and resource type
 * under camelCase keys for both JSON serializers.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;

public class ProfilePropertyDetailView
{
    [JsonProperty("name")]
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("longName")]
    [System.Text.Json.Serialization.JsonPropertyName("longName")]
    public string LongName { get; set; }

    [JsonProperty("type")]
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public ResourceType Type { get; set; }

    /// <summary>
    /// The parameterless constructor lets either serializer create an instance before filling its
    /// properties.
    /// </summary>
    public ProfilePropertyDetailView()
    {
    }

    /// <summary>
    /// Copies the three fields one-to-one from the protocol model; propertyDetail is dereferenced
    /// without a check, so it must not be null.
    /// </summary>
    public ProfilePropertyDetailView(ProfilePropertyDetail propertyDetail)
    {
        Name = propertyDetail.Name;
        LongName = propertyDetail.LongName;
        Type = propertyDetail.Type;
    }
}
