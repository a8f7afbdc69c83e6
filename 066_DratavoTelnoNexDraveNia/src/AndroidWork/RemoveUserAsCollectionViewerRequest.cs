/*
 * Mirrors AddUserAsCollectionViewerRequest, with the same user and collection IDs under an
 * enterprise, but as a separate type.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class RemoveUserAsCollectionViewerRequest : EnterpriseRequest, IHaveUserId
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string CollectionId { get; set; }
    }
}
