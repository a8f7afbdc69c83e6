/*
 * Serializable record holding one administrator's email address.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class EnterpriseAdministrator
    {
        [DataMember]
        public string Email { get; set; }
    }
}
