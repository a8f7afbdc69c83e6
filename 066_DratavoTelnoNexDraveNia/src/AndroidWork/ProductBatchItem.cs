/*
 * One batch result entry that holds an ID, a Product and an error message string side by side.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ProductBatchItem
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public Product Product { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
