namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The activity stream of a ticket.
    /// </summary>
    [DataContract]
    public class TicketActivityModel : ActivityModel
    {
        public TicketActivityModel()
        {
            ActivityType = "ticket";
        }

        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }
    }
}
