namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    /// <summary>
    /// This class is a generated wrapper data provider, extended as per business needs
    /// </summary>
    public class TicketDeviceDataWrapper : TicketDeviceData
    {
        /// <summary>
        /// The ticket id
        /// </summary>
        public string TicketId { get; set; }
    }
}
