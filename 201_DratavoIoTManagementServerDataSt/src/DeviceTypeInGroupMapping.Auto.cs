/*
 * Links one device type id to one group mapping, with its own Id and a navigation property to the
 * PropertyBasedGroupMaping named by GroupMappingId.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.DataStructures
{
    public class DeviceTypeInGroupMapping : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public int GroupMappingId
        {
            get; set;
        }

        public int DeviceTypeId
        {
            get; set;
        }

        public virtual PropertyBasedGroupMaping GroupMapping
        {
            get; set;
        }

    }

}
