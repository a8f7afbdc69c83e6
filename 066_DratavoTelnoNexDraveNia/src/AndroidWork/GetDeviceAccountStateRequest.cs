/*
 * Identifies one user and one device under an enterprise; the class is sealed, so no other request
 * type can extend it.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public sealed class GetDeviceAccountStateRequest : EnterpriseRequest, IHaveDeviceId, IHaveUserId
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string DeviceId { get; set; }
    }
}
