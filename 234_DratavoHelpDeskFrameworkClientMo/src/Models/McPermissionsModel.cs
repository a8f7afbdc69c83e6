/*
 * Data contract carrying only a device id, serialized under its property name DeviceId.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute()]
    public class McPermissionsModel
    {
        [DataMemberAttribute()]
        public string DeviceId { get; set; }
    }
}
