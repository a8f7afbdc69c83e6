namespace Dratavo.HelpDesk.Service.Contracts.Device
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A managed device as the device service exchanges it; a device of another management server names that
    /// server's connection and its own id there.
    /// </summary>
    [DataContract]
    public class DeviceModel
    {
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "family")]
        public string Family { get; set; }

        [DataMember(Name = "mcConnectionId")]
        public int? McConnectionId { get; set; }

        [DataMember(Name = "mcDeviceId")]
        public string McDeviceId { get; set; }
    }
}
