/*
 * Single boolean permission result, read from the member named hasPermission in lower camel case.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute()]   
    public class McPermission
    {         
        [DataMemberAttribute(Name="hasPermission")]
        public bool HasPermission { get; set; }
    }
}
