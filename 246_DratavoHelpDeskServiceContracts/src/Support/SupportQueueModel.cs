/*
 * A support queue as returned by the service: its id, owning group, enabled flag, name and
 * optional timeout.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    [DataContract]
    public class SupportQueueModel
    {
        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        [DataMember(Name = "groupId")]
        public int GroupId { get; set; }

        [DataMember(Name = "isEnabled")]
        public bool IsEnabled { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "isTimeoutEnabled")]
        public bool IsTimeoutEnabled { get; set; }

        /// <summary>
        /// Nullable, so a queue can carry no timeout value at all, independent of IsTimeoutEnabled.
        /// </summary>
        [DataMember(Name = "timeout")]
        public int? Timeout { get; set; }
    }
}
