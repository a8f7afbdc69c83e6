using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains all device interface properties used by <see cref="IMcDeviceManagementService"/>
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceModel
    {
        /// <summary>
        /// The device kind
        /// </summary>
        [DataMember]
        public string Kind { get; set; }
        /// <summary>
        /// The device family
        /// </summary>
        [DataMember]
        public string Family { get; set; }
        /// <summary>
        /// The device unique ID
        /// </summary>
        [DataMember]
        public string DeviceId { get; set; }
        /// <summary>
        /// The device name
        /// </summary>
        [DataMember]
        public string DeviceName { get; set; }
        /// <summary>
        /// The Host Name of a Mobicontrol Device
        /// </summary>
        [DataMember]
        public string HostName { get; set; }
        /// <summary>
        /// The device agent status
        /// </summary>
        [DataMember]
        public bool? IsAgentOnline { get; set; }
        /// <summary>
        /// The device's Operating System Version
        /// </summary>
        [DataMember]
        public string OSVersion { get; set; }
        /// <summary>
        /// The device's supported APis
        /// </summary>
        [DataMember]
        public IEnumerable<string> SupportedApis { get; set; }
        /// <summary>
        /// The Mac Address of a Device
        /// </summary>
        [DataMember]
        public string MacAddress { get; set; }
        /// <summary>
        /// The manufacturer of the device
        /// </summary>
        [DataMember]
        public string Manufacturer { get; set; }
        /// <summary>
        /// The model of the device at it's origin
        /// </summary>
        [DataMember]
        public string Model { get; set; }
        /// <summary>
        /// The Phone Number of a Device
        /// </summary>
        /// <remarks>
        /// This will not be filled on a generic device, telecom device must be used instead
        /// </remarks>
        [DataMember]
        public string PhoneNumber { get; set; }
        /// <summary>
        /// The physical serial number of a device
        /// </summary>
        [DataMember]
        public string HardwareSerialNumber { get; set; }
        /// <summary>
        /// The manufacturer serial number of a device
        /// </summary>
        [DataMember]
        public string ManufacturerSerialNumber { get; set; }
        /// <summary>
        /// The IMEI or MEID or ESN Number of a Device
        /// </summary>
        /// <remarks>
        /// This will not be filled on a generic device, telecom device must be used instead
        /// </remarks>
        [DataMember]
        public string IMEI_MEID_ESN { get; set; }
        /// <summary>
        /// Holds the assigned user's details. It stays null when the payload has no user info, so
        /// check it before reading its members.
        /// </summary>
        [DataMember]
        public McDeviceUserInfo DeviceUserInfo { get; set; }
        /// <summary>
        /// The platform of the device
        /// </summary>
        [DataMember]
        public string Platform { get; set; }
        /// <summary>
        /// The time of the last agent check-in
        /// </summary>
        [DataMember]
        public string LastCheckInTime { get; set; }
        /// <summary>
        /// The time the device was enrolled
        /// </summary>
        [DataMember]
        public string EnrollmentTime { get; set; }
        /// <summary>
        /// The <see cref="McDeviceMode"/> of the device
        /// </summary>
        [DataMember]
        public string Mode { get; set; }
        /// <summary>
        /// The device's group path
        /// </summary>
        [DataMember]
        public string Path { get; set; }
        /// <summary>
        /// The Name of the Device Group to navigate to for Tab Refresh
        /// </summary>
        [DataMember]
        public string ServerName { get; set; }
        /// <summary>
        /// The agent version of the device
        /// </summary>
        [DataMember]
        public string AgentVersion { get; set; }
        /// <summary>
        /// Indicated wether the device is agentless
        /// </summary>
        [DataMember]
        public bool IsAgentless { get; set; }
        /// <summary>
        /// The last time the agent connected
        /// </summary>
        [DataMember]
        public string LastAgentConnectTime { get; set; }
        /// <summary>
        /// The last time the agent disconnected
        /// </summary>
        [DataMember]
        public string LastAgentDisconnectTime { get; set; }
        /// <summary>
        /// The type of network connection
        /// </summary>
        [DataMember]
        public string NetworkConnectionType { get; set; }
        /// <summary>
        /// The signal strength of the WiFi connection if applicable
        /// </summary>
        [DataMember]
        public string NetworkRssi { get; set; }
        /// <summary>
        /// The BSSID of the WiFi connection if applicable
        /// </summary>
        [DataMember]
        public string NetworkBssid { get; set; }
        /// <summary>
        /// The SSID of the WiFi connection if applicable
        /// </summary>
        [DataMember]
        public string NetworkSsid { get; set; }
        /// <summary>
        /// The compliance index of the device
        /// </summary>
        [DataMember]
        public string ComplianceStatus { get; set; }
        /// <summary>
        /// Indicated if the agent is out of date
        /// </summary>
        [DataMember]
        public bool IsAgentCompatible { get; set; }
        /// <summary>
        /// The WiFi Mac Address for the device
        /// </summary>
        [DataMember]
        public string WifiMac { get; set; }
        /// <summary>
        /// The Memory information of the devie
        /// </summary>
        [DataMember]
        public McDeviceMemory Memory { get; set; }
        /// <summary>
        /// The Phone Number of the device
        /// </summary>
        /// <remarks>
        /// This will not be filled on a generic device, telecom device must be used instead
        /// </remarks>
        [DataMember]
        public string CellularCarrier { get; set; }
    }
}
