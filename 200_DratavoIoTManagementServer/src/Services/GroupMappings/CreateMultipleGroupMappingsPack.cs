/*
 * Carries the inputs of one multi-mapping request as settable, nullable properties: a target group
 * name, a single group mapping, device type ids, device type entities and custom attributes.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using GroupMapping = Dratavo.IoT.ManagementServer.DataStructures.Settings.PropertyBasedGroupMaping;

namespace Dratavo.IoT.ManagementServer.Services.GroupMappings
{
    public class CreateMultipleGroupMappingsPack
    {
        public string? TargetGroupName { get; set; }
        public GroupMapping? GroupMapping { get; set; }
        public List<int>? DeviceTypesIds { get; set; }
        public List<GroupMappingsCustomAttribute>? CustomAttributes { get; set; }
        public IList<DataStructures.SystemComponentEntities.DeviceType>? DeviceTypes { get; set; }
    }
}
