/*
 * Bundles a device's internal id, device type, protocol adapter, protocol definition, protocol
 * instance, fingerprint, name and certificate-expiry flag, all set by one constructor that also
 * turns a connection event into a ConnectionStatus.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Devices;
using Dratavo.IoT.Common.Definitions;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DeviceTemplate
    {
        public string InternalId { get; set; }
        public DeviceType DeviceType { get; set; }
        public ProtocolAdapter ProtocolAdapter { get; set; }
        public ProtocolDefinition ProtocolDefinition { get; set; }
        public ProtocolInstance ProtocolInstance { get; set; }
        public string Fingerprint { get; set; }
        public string Name { get; set; }
        public bool IsCertExpired { get; set; }
        public ConnectionStatus ConnectionStatus { get; set; }
        /// <summary>
        /// The constructor does not set DeviceId, so it stays 0 until assigned.
        /// </summary>
        public int DeviceId { get; set; }

        public DeviceTemplate(
            string internalId,
            DeviceType deviceType,
            ProtocolAdapter protocolAdapter,
            ProtocolDefinition protocol,
            ProtocolInstance protocolInstance,
            string fingerprint,
            string name,
            bool isCertExpired,
            ConnectionStatusEvent connectionStatusEvent = ConnectionStatusEvent.Online)
        {
            InternalId = internalId;
            DeviceType = deviceType;
            ProtocolAdapter = protocolAdapter;
            ProtocolDefinition = protocol;
            ProtocolInstance = protocolInstance;
            Fingerprint = fingerprint;
            Name = name;
            IsCertExpired = isCertExpired;
            // Only ConnectionStatusEvent.OfflineIntentional maps to Offline; any other event
            // value, including the default Online, maps to Online.
            ConnectionStatus = (connectionStatusEvent == ConnectionStatusEvent.OfflineIntentional)? ConnectionStatus.Offline: ConnectionStatus.Online;
        }
    }
}
