/*
 * Carries a target DeviceAccountState for one user's device under an enterprise; it is sealed and
 * matches GetDeviceAccountStateRequest plus the State member.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public sealed class SetDeviceAccountStateRequest : EnterpriseRequest, IHaveDeviceId, IHaveUserId
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public DeviceAccountState State { get; set; }
    }
}
