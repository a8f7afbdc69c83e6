/*
 * Carries the per-product capability lists to accept, under the enterprise ID inherited from
 * EnterpriseRequest.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class AcceptProductsCapabilitiesRequest : EnterpriseRequest
    {
        [DataMember]
        public ProductCapability[] ProductCapabilities { get; set; }
    }
}
