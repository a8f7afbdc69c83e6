using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Device.RestApi.Models
{
    /// <summary>
    /// Device permission settings.
    /// </summary>
    [DataContract]
    public class RemoteControlPermissionsModel
    {
        /// <summary>
        /// The DRATAVO MobiControl ID of the device.
        /// </summary>
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The user permissions granted on the phone.
        /// </summary>
        [DataMember(Name = "permissions")]
        public long Permissions { get; set; }
    }
}
