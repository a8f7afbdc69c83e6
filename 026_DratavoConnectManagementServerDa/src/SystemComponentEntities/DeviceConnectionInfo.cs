/*
 * Connection details for a device: its ids, device type id, and optional protocol adapter and
 * protocol instance ids.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DeviceConnectionInfo
    {
        public int Id { get; set; }
        public string InternalId { get; set; }
        public int DeviceTypeId { get; set; }
        public int? ProtocolAdapterId { get; set; }
        public int? ProtocolInstanceId { get; set; }
    }
}
