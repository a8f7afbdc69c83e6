/*
 * Names one collection by its ID, within the enterprise identified by the ID inherited from
 * EnterpriseRequest.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GetCollectionViewersRequest : EnterpriseRequest
    {
        [DataMember]
        public string CollectionId { get; set; }
    }
}
