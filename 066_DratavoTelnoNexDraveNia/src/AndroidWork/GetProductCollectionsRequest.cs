/*
 * Declares its own EnterpriseId instead of inheriting one from EnterpriseRequest.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GetProductCollectionsRequest
    {
        [DataMember]
        public string EnterpriseId { get; set; }
    }
}
