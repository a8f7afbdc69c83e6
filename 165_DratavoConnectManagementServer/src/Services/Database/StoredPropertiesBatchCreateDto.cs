using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
///     Data transfer object for batch creating stored properties with related entities
/// </summary>
public class StoredPropertiesBatchCreateDto
{
    /// <summary>
    ///     Gets or sets the stored property to create
    /// </summary>
    public required StoredProperty StoredProperty { get; set; }

    /// <summary>
    ///     Gets or sets the list of stored property device types to create
    /// </summary>
    public required List<StoredPropertyDeviceType> StoredPropertyDeviceTypes { get; set; }

    /// <summary>
    ///     Gets or sets the profile updates mapping for device types
    /// </summary>
    public required Dictionary<int, StoredPropertyProfileUpdateDto> DeviceTypeIdToProfileUpdateMap { get; set; }

    /// <summary>
    ///     Gets or sets the stored property device group attribute
    /// </summary>
    public StoredPropertyDeviceGroupAttribute? StoredPropertyDeviceGroupAttribute { get; set; }
}
