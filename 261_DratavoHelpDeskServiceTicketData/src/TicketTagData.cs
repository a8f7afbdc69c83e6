namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    /// <summary>
    /// This class is a generated data. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class TicketTagData
    {
        #region fields
        /// <summary>
        /// the field declarations of the TicketTag
        /// </summary>
        public int IncidentTicketId { get; set; }
        public int TagId { get; set; }
        #endregion
    }
}
