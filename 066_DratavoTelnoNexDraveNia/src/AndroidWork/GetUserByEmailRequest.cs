/*
 * Adds one email address to the inherited enterprise ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GetUserByEmailRequest : EnterpriseRequest
    {
        [DataMember]
        public string Email { get; set; }
    }
}
