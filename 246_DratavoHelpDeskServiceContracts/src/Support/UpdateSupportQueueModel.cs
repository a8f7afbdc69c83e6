/*
 * Editable queue fields passed to UpdateQueueAsync: the enabled flag, name, timeout switch and
 * nullable timeout. It carries no queue id or group id.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    [DataContract]
    public class UpdateSupportQueueModel
    {
        [DataMember(Name = "isEnabled")]
        public bool IsEnabled { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "isTimeoutEnabled")]
        public bool IsTimeoutEnabled { get; set; }
        [DataMember(Name = "timeout")]
        public int? Timeout { get; set; }
    }
}
