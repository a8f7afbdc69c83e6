/*
 * One permission entry from GetPermissions: its name, whether it is allowed, the role and asset it
 * applies to, and the parent groups it inherits from.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute]
    public class McUserRightDetails
    {
        [DataMemberAttribute]
        public string Permission { get; set; }

        [DataMemberAttribute]
        public bool IsAllowed { get; set; }

        [DataMemberAttribute]
        public IEnumerable<McUserRightParentGroup> InheritsFrom { get; set; }

        [DataMemberAttribute]
        public string Role { get; set; }

        [DataMemberAttribute()]
        public McAsset Asset { get; set; }
    }
}
