/*
 * Maps an internal device ID to the device ID string used by one protocol instance.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceToApiDeviceId : IDatabaseEntity
    {
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public int ProtocolInstanceId { get; set; }
        public string ApiDeviceId { get; set; } = null!;
    }
}
