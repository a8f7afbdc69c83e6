using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Cache;

/// <summary>
/// Represents an individual operation that affects <see cref="CacheManager"/>'s internal states.
/// </summary>
internal class DeviceInGroupOperation
{
    /// <summary>
    /// Private so that instances come only from the factories, which keep GroupId in step with
    /// Type.
    /// </summary>
    private DeviceInGroupOperation(DeviceInGroupOperationType type,
        IEnumerable<int> deviceIds,
        int? groupId)
    {
        // The sequence is kept as given, not copied; if it is lazy, it is enumerated each time it
        // is read.
        DeviceIds = deviceIds;
        Type = type;
        GroupId = groupId;
    }

    /// <summary>
    /// Gets the type of the operation. 
    /// </summary>
    public DeviceInGroupOperationType Type { get; }

    /// <summary>
    /// Gets the ids of the devices that will be included in this operation.
    /// </summary>
    public IEnumerable<int> DeviceIds { get; }

    /// <summary>
    /// Gets the group's id that defines the scope of this operation.
    /// This is <c>null</c> when <see cref="Type" /> is <see cref="DeviceInGroupOperationType.RemoveFromEveryGroup" />
    /// </summary>
    public int? GroupId { get; }

    /// <summary>
    /// Represents an operation that add the devices to a group.
    /// </summary>
    /// <param name="deviceIds">Devices that will be added to a group.</param>
    /// <param name="groupId">The target group.</param>
    /// <returns><see cref="DeviceInGroupOperation" /> object with the describing data.</returns>
    public static DeviceInGroupOperation Add(IEnumerable<int> deviceIds, int groupId)
    {
        // Adding needs a concrete group, so this factory takes a non-nullable id.
        return new DeviceInGroupOperation(DeviceInGroupOperationType.AddToGroup, deviceIds, groupId);
    }

    /// <summary>
    /// Represents an operation that remove the devices from a group.
    /// </summary>
    /// <param name="deviceIds">Devices that will be removed from a group.</param>
    /// <param name="groupId">Group from which the devices removed.</param>
    /// <returns><see cref="DeviceInGroupOperation" /> object with the describing data.</returns>
    public static DeviceInGroupOperation Remove(IEnumerable<int> deviceIds, int groupId)
    {
        // Removing from one group also needs a concrete group id, unlike RemoveEverywhere.
        return new DeviceInGroupOperation(DeviceInGroupOperationType.RemoveFromGroup, deviceIds, groupId);
    }

    /// <summary>
    /// Represents an operation that remove the devices from all group.
    /// </summary>
    /// <param name="deviceIds">Devices that will be removed from all group.</param>
    /// <returns><see cref="DeviceInGroupOperation" /> object with the describing data.</returns>
    public static DeviceInGroupOperation RemoveEverywhere(IEnumerable<int> deviceIds)
    {
        // default here is null for int?, which marks the operation as having no single group
        // scope.
        return new DeviceInGroupOperation(DeviceInGroupOperationType.RemoveFromEveryGroup, deviceIds, default);
    }
}
