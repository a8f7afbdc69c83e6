/*
 * One entry of a GetDevicesByName result page, wrapping a single McDeviceModel under the member
 * Device.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [ExcludeFromCodeCoverageAttribute()]
    [DataContractAttribute()]
    public class McSearchResultItem
    {
        [DataMemberAttribute()]
        public McDeviceModel Device { get; set; }
    }
}
