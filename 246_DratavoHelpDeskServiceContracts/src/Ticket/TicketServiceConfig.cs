namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Settings of the ticket service.
    /// </summary>
    [DataContract]
    public class TicketServiceConfig
    {
        [DataMember(Name = "serviceLevelAgreement")]
        public ServiceLevelAgreementConfig ServiceLevelAgreement { get; set; }
    }
}
