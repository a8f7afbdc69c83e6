/*
 * Wraps the SupportQueueConfig timeout limits under the supportQueueConfig member.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    [DataContract]
    public class SupportServiceConfig
    {
        [DataMember(Name = "supportQueueConfig")]
        public SupportQueueConfig SupportQueueConfig { get; set; }
    }
}
