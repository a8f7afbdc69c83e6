/*
 * Describes one group-membership change for a set of device ids: add to a group, remove from a
 * group, or remove from every group, built only through the three factories.
 */
namespace Dratavo.Connect.ManagementServer.Cache
{
    internal class DeviceInGroupOperation
    {
        /// <summary>
        /// Private, so every instance comes from a factory, and the operation type always matches
        /// whether a group id is set.
        /// </summary>
        private DeviceInGroupOperation(
            DeviceInGroupOperationType type,
            IEnumerable<int> deviceIds,
            int? groupId)
        {
            DeviceIds = deviceIds;
            Type = type;
            GroupId = groupId;
        }

        public static DeviceInGroupOperation Add(IEnumerable<int> deviceIds, int groupId)
        {
            return new DeviceInGroupOperation(DeviceInGroupOperationType.AddToGroup, deviceIds, groupId);
        }

        public static DeviceInGroupOperation Remove(IEnumerable<int> deviceIds, int groupId)
        {
            return new DeviceInGroupOperation(DeviceInGroupOperationType.RemoveFromGroup, deviceIds, groupId);
        }

        public static DeviceInGroupOperation RemoveEverywhere(IEnumerable<int> deviceIds)
        {
            return new DeviceInGroupOperation(DeviceInGroupOperationType.RemoveFromEveryGroup, deviceIds, null);
        }

        public DeviceInGroupOperationType Type { get; }

        public IEnumerable<int> DeviceIds { get; }

        /// <summary>
        /// Null only for RemoveFromEveryGroup.
        /// </summary>
        public int? GroupId { get; }
    }
}
