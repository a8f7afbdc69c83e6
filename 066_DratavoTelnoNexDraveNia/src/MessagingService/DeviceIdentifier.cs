/*
 * Identifies one device by an identifier string and its device family.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.MessagingService
{
    [DataContract]
    public class DeviceIdentifier
    {
        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public DeviceFamily Type { get; set; }
    }
}
