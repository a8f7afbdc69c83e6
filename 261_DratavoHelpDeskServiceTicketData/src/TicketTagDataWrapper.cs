namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    /// <summary>
    /// This class is a generated wrapper data provider, extended as per business needs
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class TicketTagDataWrapper : TicketTagData
    {
        /// <summary>
        /// The ticket id
        /// </summary>
        public string TicketId { get; set; }
    }
}
