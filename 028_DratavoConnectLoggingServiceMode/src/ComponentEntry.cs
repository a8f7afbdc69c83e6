namespace Dratavo.Connect.LoggingService.Models;

using System.Text.Json.Serialization;

/// <summary>Defines a component entry.</summary>
public class ComponentEntry
{
    /// <summary>Gets or sets the ComponentID.</summary>
    [JsonPropertyName("componentId")]
    public string ComponentId { get; set; }

    /// <summary>Gets or sets the ComponentName.</summary>
    [JsonPropertyName("componentName")]
    public string ComponentName { get; set; }
}
