namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

/// <summary>
/// Represents where a specific value for a stored property has been defined for a device group.
/// </summary>
public enum StoredPropertyDeviceGroupValueOrigin
{
    /// <summary>
    /// For the specific device group requested
    /// </summary>
    ThisGroup = 0,

    /// <summary>
    /// For an ancestor device group (parent) relative to this device group
    /// </summary>
    ParentGroup = 1,

    /// <summary>
    /// Reverted to default
    /// </summary>
    Default = 2,
}
