using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Data Structure - representing StoredPropertyContainer.
/// </summary>
public class StoredPropertyContainer
{
    /// <summary>
    /// Stored Property.
    /// </summary>
    public StoredProperty StoredProperty { get; init; }

    /// <summary>
    /// List of StoredPropertyDeviceType to ProfileRepresentation pairs.
    /// </summary>
    public List<(StoredPropertyDeviceType StoredPropertyDeviceType, ProfileRepresentation ProfileRepresentation)> StoredPropertyPerDeviceType { get; init; }

    /// <summary>
    /// Whether the stored property contains device stored property that is not visible to the current logged in user.
    /// </summary>
    public bool LimitedAccess { get; init; }
}
