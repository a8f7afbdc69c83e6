namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Class to capture the attribute relation of the group profile property.
/// </summary>
public class StoredPropertyDeviceGroupAttributeView
{
    /// <summary>
    /// Gets or sets the ambiguity resolution value of the profile attribute property.
    /// </summary>
    /// <example>AR_VALUE_1</example>
    [Newtonsoft.Json.JsonProperty("ambiguityResolutionValue")]
    [System.Text.Json.Serialization.JsonPropertyName("ambiguityResolutionValue")]
    public string AmbiguityResolutionValue { get; set; }
}
