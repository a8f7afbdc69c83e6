/*
 * Named collection of products: its ID is a string, and its members are an array of product IDs,
 * not Product objects.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ProductCollection
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string[] ProductIds { get; set; }
    }
}
