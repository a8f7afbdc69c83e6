/*
 * Identifies one product collection by its ID, within the enterprise named by the inherited ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class DeleteProductCollectionRequest : EnterpriseRequest
    {
        [DataMember]
        public string ProductCollectionId { get; set; }
    }
}
