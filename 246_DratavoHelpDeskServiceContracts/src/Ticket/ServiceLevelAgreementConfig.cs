namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Service targets of the tickets: hours to resolve, by priority.
    /// </summary>
    [DataContract]
    public class ServiceLevelAgreementConfig
    {
        [DataMember(Name = "serviceTargetsInHours")]
        public IDictionary<string, int> ServiceTargetsInHours { get; set; }
    }
}
