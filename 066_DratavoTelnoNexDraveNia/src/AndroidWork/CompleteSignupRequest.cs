/*
 * Carries a completion token and an enterprise token; it has no enterprise ID because it does not
 * extend EnterpriseRequest.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class CompleteSignupRequest
    {
        [DataMember]
        public string CompletionToken { get; set; }

        [DataMember]
        public string EnterpriseToken { get; set; }
    }
}
