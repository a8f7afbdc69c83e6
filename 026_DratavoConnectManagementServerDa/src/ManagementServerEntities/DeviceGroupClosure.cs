/*
 * Stores one group closure row: an ID, a parent ID and the depth between them.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceGroupClosure : IDatabaseEntity
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public int Depth { get; set; }
    }
}
