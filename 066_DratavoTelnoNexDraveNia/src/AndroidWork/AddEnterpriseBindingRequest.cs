/*
 * Request carrying one primary domain; it has no enterprise ID because it does not extend
 * EnterpriseRequest.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class AddEnterpriseBindingRequest
    {
        [DataMember]
        public string PrimaryDomain { get; set; }
    }
}
