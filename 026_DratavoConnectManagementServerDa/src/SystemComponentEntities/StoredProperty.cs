using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Stored property database entity.
/// </summary>
public class StoredProperty : IDatabaseEntity
{
    /// <summary>
    /// Built once from the two GlobalConstants values joined by '#'. Any property id that contains
    /// this text is treated as a device group stored property. The field is static and not
    /// readonly, so reassigning it changes that check everywhere.
    /// </summary>
    [JsonIgnore]
    public static string FullGroupStoredPropertyIdentifier = $"{GlobalConstants.StoredPropertyPrefix}#{GlobalConstants.StoredPropertyDeviceGroupIdentifier}";

    /// <summary>
    /// A null id returns false instead of throwing. The match is a substring test anywhere in the
    /// id, not only at its start.
    /// </summary>
    public static bool CheckIsDeviceGroupStoredPropertyId(string propertyId)
    {
        return propertyId?.Contains(FullGroupStoredPropertyIdentifier) ?? false;
    }

    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// Stored property name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Stored property id that represents stored property device stored value.
    /// </summary>
    public string PropertyId { get; set; }

    /// <summary>
    /// DateTime when the stored property was created.
    /// </summary>
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// DateTime when the stored property was last modified.
    /// </summary>
    public DateTimeOffset LastModifiedDate { get; set; }

    /// <summary>
    /// The user id that created the stored property.
    /// </summary>
    public int CreatedBy { get; set; }

    /// <summary>
    /// The user id that was the last modified the stored property.
    /// </summary>
    public int LastModifiedBy { get; set; }

    /// <summary>
    /// Collection of stored property device types.
    /// </summary>
    [JsonIgnore]
    public virtual List<StoredPropertyDeviceType> StoredPropertyDeviceTypes { get; set; } = [];

    /// <summary>
    /// Created by user Navigation.
    /// </summary>
    [JsonIgnore]
    public virtual SecurityUser CreatedByUser { get; set; }

    /// <summary>
    /// Last modified user Navigation.
    /// </summary>
    [JsonIgnore]
    public virtual SecurityUser LastModifiedByUser { get; set; }

    /// <summary>
    /// DeviceGroup StoredProperty Attributes.
    /// </summary>
    [JsonIgnore]
    public virtual StoredPropertyDeviceGroupAttribute StoredPropertyDeviceGroupAttribute { get; set; }

    /// <summary>
    /// Clones the object.
    /// </summary>
    /// <returns>Cloned object.</returns>
    public StoredProperty Clone()
    {
        // Shallow copy: the clone shares the StoredPropertyDeviceTypes list, the user navigations
        // and the group attribute with the original, so changing those through either object
        // affects both.
        return (StoredProperty)MemberwiseClone();
    }

    /// <summary>
    /// Whether this is a DeviceGroup stored property.
    /// </summary>
    [JsonIgnore]
    public bool IsDeviceGroupStoredProperty => CheckIsDeviceGroupStoredPropertyId(PropertyId);
}
