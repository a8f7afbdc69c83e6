namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A help-desk ticket as the ticket service exchanges it.
    /// </summary>
    [DataContract]
    public class TicketModel
    {
        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "creationUserId")]
        public int CreationUserId { get; set; }

        [DataMember(Name = "reporterId")]
        public int ReporterId { get; set; }
    }
}
