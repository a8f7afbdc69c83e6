/*
 * Pairs a user ID and a collection ID under an enterprise; IHaveUserId lets code written against
 * that interface read UserId.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class AddUserAsCollectionViewerRequest : EnterpriseRequest, IHaveUserId
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string CollectionId { get; set; }
    }
}
