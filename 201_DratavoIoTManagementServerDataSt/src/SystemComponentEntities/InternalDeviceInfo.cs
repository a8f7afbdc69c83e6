/*
 * Groups four string identifiers for a device: internal id, internal device type id, protocol
 * instance address and internal protocol adapter id.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class InternalDeviceInfo
    {
        public string InternalDeviceId { get; set; }
        public string InternalDeviceTypeId { get; set; }
        public string ProtocolInstanceAddress { get; set; }
        public string InternalProtocolAdapterId { get; set; }

        /// <summary>
        /// The only constructor, so every instance gets all four values here; null arguments become
        /// null properties.
        /// </summary>
        public InternalDeviceInfo(string internalDeviceId, string internalDeviceTypeId, string 
            protocolInstanceAddress, string internalProtocolAdapterId)
        {
            InternalDeviceId = internalDeviceId;
            InternalDeviceTypeId = internalDeviceTypeId;
            ProtocolInstanceAddress = protocolInstanceAddress;
            InternalProtocolAdapterId = internalProtocolAdapterId;
        }
    }
}
