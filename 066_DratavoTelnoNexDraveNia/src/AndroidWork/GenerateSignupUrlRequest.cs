/*
 * Carries an admin email and a callback URL string; unlike the EnterpriseRequest subclasses, it
 * has no enterprise ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GenerateSignupUrlRequest
    {
        [DataMember]
        public string AdminEmail { get; set; }

        [DataMember]
        public string CallbackUrl { get; set; }
    }
}
