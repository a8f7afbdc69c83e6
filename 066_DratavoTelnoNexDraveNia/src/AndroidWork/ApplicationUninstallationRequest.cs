/*
 * Has the same device, product and user IDs as ApplicationInstallationRequest under an enterprise,
 * but is a distinct type, so the serializer and callers can tell the two apart.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ApplicationUninstallationRequest : EnterpriseRequest, IHaveDeviceId, IHaveUserId
    {
        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string ProductId { get; set; }

        [DataMember]
        public string UserId { get; set; }
    }
}
