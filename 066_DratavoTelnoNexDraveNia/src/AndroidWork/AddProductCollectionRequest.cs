/*
 * Wraps one ProductCollection together with the enterprise ID inherited from EnterpriseRequest.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class AddProductCollectionRequest : EnterpriseRequest
    {
        [DataMember]
        public ProductCollection ProductCollection { get; set; }
    }
}
