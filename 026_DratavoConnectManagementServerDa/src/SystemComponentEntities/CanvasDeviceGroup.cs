/*
 * Join row assigning a canvas to a device group, with both foreign key ids and navigation
 * properties to each side.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class CanvasDeviceGroup : IDatabaseEntity
    {
        public int Id { get; set; }
        public int CanvasId { get; set; }
        public int DeviceGroupId { get; set; }

        public virtual Canvas Canvas { get; set; }
        public virtual DeviceGroup DeviceGroup { get; set; }
    }
}
