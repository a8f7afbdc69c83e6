/*
 * Names one product for one device and one user under an enterprise; IHaveDeviceId and IHaveUserId
 * expose both IDs to code written against those interfaces.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ApplicationInstallationRequest : EnterpriseRequest, IHaveDeviceId, IHaveUserId
    {
        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string ProductId { get; set; }

        [DataMember]
        public string UserId { get; set; }
    }
}
