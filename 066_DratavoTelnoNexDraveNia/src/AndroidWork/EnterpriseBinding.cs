/*
 * Describes a bound enterprise: its name, primary domain, ID, a kind string and a list of
 * administrators.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class EnterpriseBinding
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PrimaryDomain { get; set; }

        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string EnterpriseKind { get; set; }

        /// <summary>
        /// Order = 1 puts Administrators after the four members that have no Order; those serialize
        /// first, in alphabetical order.
        /// </summary>
        [DataMember(Order = 1)]
        public EnterpriseAdministrator[] Administrators { get; set; }
    }
}
