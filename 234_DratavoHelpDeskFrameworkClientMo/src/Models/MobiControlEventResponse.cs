/*
 * List of MobiControlEvent records plus an IsOrphan flag, each bound to its exact member name.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute()]
    [ExcludeFromCodeCoverage]
    public class MobiControlEventResponse
    {
        [DataMemberAttribute(Name="Events")]
        public IEnumerable<MobiControlEvent> Events { get; set; }

        [DataMemberAttribute(Name="IsOrphan")]
        public bool IsOrphan { get; set; }
    }
}
