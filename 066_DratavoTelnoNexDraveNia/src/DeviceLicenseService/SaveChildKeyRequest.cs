using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    /// <summary>
    /// Request for binding parent license and child key.
    /// </summary>
    [DataContract]
    public class SaveChildKeyRequest : IHaveDeviceId
    {
        /// <summary>
        /// Together with InstallationId, identifies which registration the child key is bound to.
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
        /// License type id.
        /// </summary>
        [DataMember]
        public int LicenseTypeId { get; set; }

        /// <summary>
        /// Child license key for binding agent to gateway license.
        /// </summary>
        [DataMember]
        public string ChildKey { get; set; }

        /// <summary>
        /// Webroot device id
        /// </summary>
        [DataMember(Order = 1)]
        public string WebrootDeviceId { get; set; }
    }
}
