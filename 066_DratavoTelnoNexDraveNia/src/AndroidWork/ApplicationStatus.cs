/*
 * Reports one product's installation status, with an error message kept as a separate string
 * member.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class ApplicationStatus
    {
        [DataMember]
        public string ProductId { get; set; }

        [DataMember]
        public InstallationStatus Status { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
