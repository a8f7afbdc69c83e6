/*
 * Holds a serialized payload string and the base32 text of its signature.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia
{
    [DataContract]
    public class SignedData
    {
        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string Signature { get; set; }
    }
}
