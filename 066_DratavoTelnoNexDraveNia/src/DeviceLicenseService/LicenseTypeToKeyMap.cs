/*
 * Pairs one license type number with its license key string.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    [DataContract]
    public class LicenseTypeToKeyMap
    {
        [DataMember]
        public int LicenseType { get; set; }

        [DataMember]
        public string Key { get; set; }
    }
}
