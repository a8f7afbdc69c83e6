/*
 * One capability entry: an ID and its state, both kept as free-form strings.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class Capability
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string State { get; set; }
    }
}
