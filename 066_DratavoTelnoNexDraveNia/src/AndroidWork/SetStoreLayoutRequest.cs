/*
 * Sets a homepage ID and a StoreLayoutType value for the enterprise named by the inherited ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class SetStoreLayoutRequest : EnterpriseRequest
    {
        [DataMember]
        public string HomepageId { get; set; }

        [DataMember]
        public StoreLayoutType StoreLayoutType { get; set; }
    }
}
