using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    /// <summary>
    /// Holds the parent keys for the requested license types, along with the callback interval.
    /// </summary>
    [DataContract]
    public class DeviceLicenseResult
    {
        /// <summary>
        /// Order number = LicenseType. Stored LicenseKeys for this enrollment session or NULL if no license is available. Contains keys for requested types only.
        /// </summary>
        [DataMember]
        public LicenseTypeToKeyMap[] ParentLicenses { get; set; }

        /// <summary>
        /// Callback time in seconds.
        /// </summary>
        [DataMember]
        public int CallBackSeconds { get; set; }
    }
}
