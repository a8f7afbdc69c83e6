/*
 * Holds a version name and an integer code; both setters are private, so only deserialization
 * fills them.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ProductVersion
    {
        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public int Code { get; private set; }
    }
}
