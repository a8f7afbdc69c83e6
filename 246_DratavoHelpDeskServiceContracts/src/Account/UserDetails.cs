/*
 * Carries a user's name and group names as a data contract, serialized under the names "userName"
 * and "userGroups".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract]
    public class UserDetails
    {
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "userGroups")]
        public IEnumerable<string> UserGroups { get; set; }
    }
}
