/*
 * Data contract that carries a tenant license state as a free-form string.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract]
    public class TenantLicenseInfoModel
    {
        [DataMember(Name = "state")]
        public string State { get; set; }
    }
}
