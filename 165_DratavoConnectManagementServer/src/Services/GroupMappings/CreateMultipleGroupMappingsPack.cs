using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.GroupMappings;

/// <summary>
/// Holds the arguments used to create multiple group mappings.
/// </summary>
public class CreateMultipleGroupMappingsPack
{
    /// <summary>
    /// Gets or sets name of the target group.
    /// </summary>
    public string? TargetGroupName { get; set; }

    /// <summary>
    /// Gets or sets the group mapping.
    /// </summary>
    public PropertyBasedGroupMaping? GroupMapping { get; set; }

    /// <summary>
    /// Gets or sets the device types identifiers.
    /// </summary>
    public List<int>? DeviceTypesIds { get; set; }

    /// <summary>
    /// Gets or sets the custom attributes.
    /// </summary>
    public List<GroupMappingsCustomAttribute>? CustomAttributes { get; set; }

    /// <summary>
    /// Gets or sets the device types.
    /// </summary>
    public IList<DeviceType>? DeviceTypes { get; set; }
}
