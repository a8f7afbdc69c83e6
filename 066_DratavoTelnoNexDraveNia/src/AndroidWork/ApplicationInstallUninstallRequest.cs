/*
 * Batches several product actions for one device and one user under an enterprise; each
 * ApplicationAction names its own product, so one request can carry a different action per
 * product.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ApplicationInstallUninstallRequest : EnterpriseRequest, IHaveDeviceId, IHaveUserId
    {
        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public ApplicationAction[] ProductAction { get; set; }
    }
}
