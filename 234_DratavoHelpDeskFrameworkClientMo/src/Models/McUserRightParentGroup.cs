/*
 * A parent group that a permission is inherited from, with that group's own allowed flag.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute]
    public class McUserRightParentGroup
    {
        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public bool IsAllowed { get; set; }
    }
}
