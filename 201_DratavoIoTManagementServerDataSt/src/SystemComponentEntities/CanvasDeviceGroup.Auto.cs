/*
 * Links one canvas to one device group by numeric ids, with its own Id and navigation properties
 * to both the Canvas and the DeviceGroup objects.
 */
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class CanvasDeviceGroup : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public int CanvasId
        {
            get; set;
        }

        public int DeviceGroupId
        {
            get; set;
        }

        public virtual Canvas Canvas
        {
            get; set;
        }

        public virtual DeviceGroup DeviceGroup
        {
            get; set;
        }

    }

}
