/*
 * Returns a product set as a bare array of product IDs.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ProductSetResponse
    {
        [DataMember]
        public string[] ProductIds { get; set; }
    }
}
