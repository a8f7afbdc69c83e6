/*
 * Bundle of string ids locating a device: its own id, its device type id, the protocol instance
 * address and the protocol adapter id.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class InternalDeviceInfo
    {
        public string InternalDeviceId { get; set; }
        public string InternalDeviceTypeId { get; set; }
        public string ProtocolInstanceAddress { get; set; }
        public string InternalProtocolAdapterId { get; set; }

        /// <summary>
        /// This is the only constructor, so every instance is built with all four values supplied
        /// in this order.
        /// </summary>
        public InternalDeviceInfo(string internalDeviceId, string internalDeviceTypeId, string protocolInstanceAddress, string internalProtocolAdapterId)
        {
            InternalDeviceId = internalDeviceId;
            InternalDeviceTypeId = internalDeviceTypeId;
            ProtocolInstanceAddress = protocolInstanceAddress;
            InternalProtocolAdapterId = internalProtocolAdapterId;
        }
    }
}
