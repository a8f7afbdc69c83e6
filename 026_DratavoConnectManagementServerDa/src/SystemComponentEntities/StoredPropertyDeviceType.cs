using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Navigation class for <see cref="DataStructures.StoredProperty"/> and <see cref="DataStructures.DeviceType"/>.
/// </summary>
public class StoredPropertyDeviceType : IDatabaseEntity
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// Stored Property reference.
    /// </summary>
    public int StoredPropertyId { get; set; }

    /// <summary>
    /// Device Type reference.
    /// </summary>
    public int DeviceTypeId { get; set; }

    /// <summary>
    /// Stored property navigation.
    /// </summary>
    [JsonIgnore]
    public virtual StoredProperty StoredProperty { get; set; }

    /// <summary>
    /// DeviceType navigation.
    /// </summary>
    [JsonIgnore]
    public virtual DeviceType DeviceType { get; set; }
}
