/*
 * Carries the connection-related ids of one device: its Id, internal id, device type id and
 * optional protocol adapter and instance ids; here DeviceTypeId cannot be null, unlike in Device.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DeviceConnectionInfo
    {

        public int Id
        {
            get; set;
        }

        public string InternalId
        {
            get; set;
        }

        public int DeviceTypeId
        {
            get; set;
        }

        public int? ProtocolAdapterId
        {
            get; set;
        }

        public int? ProtocolInstanceId
        {
            get; set;
        }

    }

}
