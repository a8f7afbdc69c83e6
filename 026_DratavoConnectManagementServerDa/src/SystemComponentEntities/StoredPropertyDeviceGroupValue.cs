namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Represents a single value of StoredProperty of DeviceGroup type for a specific group.
/// </summary>
public class StoredPropertyDeviceGroupValue
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public int StoredPropertyDeviceGroupAttributeId { get; set; }

    /// <summary>
    /// Device Group (group) that the value belongs to.
    /// </summary>
    public int DeviceGroupId { get; set; }

    /// <summary>
    /// Value that should be used for the group.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Creation date.
    /// </summary>
    public DateTimeOffset Created { get; set; }

    /// <summary>
    /// Last updated date.
    /// </summary>
    public DateTimeOffset Updated { get; set; }
}
