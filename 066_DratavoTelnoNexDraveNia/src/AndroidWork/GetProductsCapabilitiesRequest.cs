/*
 * Lists the product IDs whose capabilities are requested, under the inherited enterprise ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GetProductsCapabilitiesRequest : EnterpriseRequest
    {
        [DataMember]
        public string[] ProductIds { get; set; }
    }
}
