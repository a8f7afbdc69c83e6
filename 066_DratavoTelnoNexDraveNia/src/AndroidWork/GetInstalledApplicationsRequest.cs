/*
 * Identifies one user and one device under an enterprise, and exposes both IDs through IHaveUserId
 * and IHaveDeviceId.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GetInstalledApplicationsRequest : EnterpriseRequest, IHaveDeviceId, IHaveUserId
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string DeviceId { get; set; }
    }
}
