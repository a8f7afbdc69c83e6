/*
 * View of the initiator of an activity, copied from any IActivityInitiator and given matching
 * Newtonsoft and System.Text.Json key names so both serializers use the same camelCase keys.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;

public class ActivityInitiatorView : IActivityInitiator
{
    [JsonProperty("activityId")]
    [JsonPropertyName("activityId")]
    public Guid ActivityId { get; set; }

    [JsonProperty("type")]
    [JsonPropertyName("type")]
    public ActivityInitiatorTypes Type { get; set; }

    /// <summary>
    /// Name is declared non-nullable, but the parameterless constructor leaves it unset, so it is
    /// null until a deserializer or the copy constructor assigns it.
    /// </summary>
    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("externalIdText")]
    [JsonPropertyName("externalIdText")]
    public string? ExternalIdText { get; set; }

    [JsonProperty("externalId")]
    [JsonPropertyName("externalId")]
    public long? ExternalId { get; set; }

    [JsonProperty("externalType")]
    [JsonPropertyName("externalType")]
    public ExternalObjectTypes ExternalType { get; set; }

    public ActivityInitiatorView()
    {

    }

    /// <summary>
    /// Copies the six interface properties; a null source throws on the first read.
    /// </summary>
    public ActivityInitiatorView(IActivityInitiator source)
    {
        ActivityId = source.ActivityId;
        Type = source.Type;
        Name = source.Name;
        ExternalIdText = source.ExternalIdText;
        ExternalId = source.ExternalId;
        ExternalType = source.ExternalType;
    }
}
