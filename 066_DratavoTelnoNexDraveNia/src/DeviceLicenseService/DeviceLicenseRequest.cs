using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    /// <summary>
    /// Request for device license.
    /// </summary>
    [DataContract]
    public class DeviceLicenseRequest : IHaveDeviceId
    {
        /// <summary>
        /// Identifies the registered installation together with InstallationId.
        /// </summary>
        [DataMember]
        public string RegistrationCode { get; set; }

        /// <summary>
        /// Installation id for registration.
        /// </summary>
        [DataMember]
        public string InstallationId { get; set; }

        /// <summary>
        /// Universal device id.
        /// </summary>
        [DataMember]
        public string DeviceId { get; set; }

        /// <summary>
        /// Used in the service for updateing last checkin datetime and server saving.
        /// </summary>
        [DataMember]
        public string AgentVersion { get; set; }

        /// <summary>
        /// License type id.
        /// </summary>
        [DataMember]
        public int LicenseTypeId { get; set; }

        /// <summary>
        /// Child license key for saving agent to gateway connection.
        /// </summary>
        [DataMember]
        public string ChildKey { get; set; }
    }
}
