/*
 * Groups the capability entries that belong to one product ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ProductCapability
    {
        [DataMember]
        public string ProductId { get; set; }

        [DataMember]
        public Capability[] Capabilities { get; set; }
    }
}
