/*
 * Adds one account identifier to the inherited enterprise ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class RequestAndroidUser : EnterpriseRequest
    {
        [DataMember]
        public string AccountIdentifier { get; set; }
    }
}
