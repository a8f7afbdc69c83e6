/*
 * Serializable wrapper around a single token string.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class Authorization
    {
        [DataMember]
        public string Token { get; set; }
    }
}
