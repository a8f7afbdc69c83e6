/*
 * Stores one device type closure row: an ID, a parent ID and their depth.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceTypeClosure : IDatabaseEntity
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public int Depth { get; set; }
    }
}
