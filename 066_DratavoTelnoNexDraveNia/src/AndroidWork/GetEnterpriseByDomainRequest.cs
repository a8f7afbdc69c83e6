/*
 * Adds one domain string to the inherited enterprise ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GetEnterpriseByDomainRequest : EnterpriseRequest
    {
        [DataMember]
        public string Domain { get; set; }
    }
}
