/*
 * Maps a DeviceId plus ProtocolInstanceId pair to a string ApiDeviceId, stored as its own row.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceToApiDeviceId : IDatabaseEntity
    {
        public int Id                { get; set; }
        public int DeviceId          { get; set; }
        public int ProtocolInstanceId { get; set; }
        public string ApiDeviceId    { get; set; }
    }
}
