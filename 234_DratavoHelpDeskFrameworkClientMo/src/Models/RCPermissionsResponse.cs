/*
 * Wraps the RCPermissions flag set returned under the member RemoteControlPermissions.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute]
    public class RCPermissionsResponse
    {
        [DataMemberAttribute()]
        public RCPermissions RemoteControlPermissions { get; set; }
    }
}
