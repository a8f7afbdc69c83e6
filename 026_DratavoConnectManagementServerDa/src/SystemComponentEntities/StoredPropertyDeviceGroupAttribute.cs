namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Represents StoredProperty of Device Group type.
/// </summary>
public class StoredPropertyDeviceGroupAttribute
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// StoredProperty foreign key.
    /// </summary>
    public int StoredPropertyId { get; set; }

    /// <summary>
    /// Fallback value.
    /// </summary>
    public string DefaultValue { get; set; }

    /// <summary>
    /// Value that would be used when the resolution produces multiple results.
    /// </summary>
    public string AmbiguityResolutionValue { get; set; }
}
