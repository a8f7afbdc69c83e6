/*
 * Pairs an account identifier with a user ID under an enterprise; the user ID is also exposed
 * through IHaveUserId.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class RequestAccountToken : EnterpriseRequest, IHaveUserId
    {
        [DataMember]
        public string AccountIdentifier { get; set; }

        [DataMember]
        public string UserId { get; set; }
    }
}
