using Dratavo.Connect.Common.Definitions;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// In-memory description of a device built from protocol data. There is no parameterless
    /// constructor.
    /// </summary>
    public class DeviceTemplate
    {
        public string InternalId { get; set; }
        public DeviceType DeviceType { get; set; }
        public ProtocolAdapter ProtocolAdapter { get; set; }
        public ProtocolDefinition ProtocolDefinition { get; set; }
        public ProtocolInstance ProtocolInstance { get; set; }
        /// <summary>
        /// The fingerprint field can be:<br/>
        /// • client certificate fingerprint for communication with agents (.NET devices) based on Http(s) protocols - additionally, IsCertExpired field tells whether certificate is expired (for not expired doesn't appear; true when expired)<br/>
        /// • machine id value for Linux devices (SecuGen fingerprint readers and SecuGen Real-Time PA)<br/>
        /// • androidId value for Android agent<br/>
        /// • other unique device ID value for other protocols, like USB serial number, device UniqueID for LoRa<br/>
        /// • randomly generated string for PUSH mechanism devices (Java agent, AV applications, iOS, WinCE)
        /// </summary>
        public string Fingerprint { get; set; }
        public string Name { get; set; }
        public bool IsCertExpired { get; set; }
        public ConnectionStatus ConnectionStatus { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays 0 until it is assigned.
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// The connection event defaults to TransportUp, which yields Disconnected.
        /// </summary>
        public DeviceTemplate(string internalId, DeviceType deviceType, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol, ProtocolInstance protocolInstance, string fingerprint, string name, bool isCertExpired, ConnectionStatusEvent connectionStatusEvent = ConnectionStatusEvent.TransportUp)
        {
            InternalId = internalId;
            DeviceType = deviceType;
            ProtocolAdapter = protocolAdapter;
            ProtocolDefinition = protocol;
            ProtocolInstance = protocolInstance;
            Fingerprint = fingerprint;
            Name = name;
            IsCertExpired = isCertExpired;
            // Only SecureChannelUp counts as connected. Every other event, including the default,
            // gives Disconnected.
            ConnectionStatus =
                connectionStatusEvent == ConnectionStatusEvent.SecureChannelUp
                    ? ConnectionStatus.Connected
                    : ConnectionStatus.Disconnected;
        }
    }
}
