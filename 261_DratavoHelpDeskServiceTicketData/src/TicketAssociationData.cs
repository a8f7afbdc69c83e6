namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.CodeDom.Compiler;

    /// <summary>
    /// Entity object for table dbo.TicketAssociation. Automatically generated.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public class TicketAssociationData
    {
        public int TicketAssociationId { get; set; }
        public int SourceIncidentTicketId { get; set; }
        public int DestinationIncidentTicketId { get; set; }
        public string AssociationType { get; set; }
        public string SourceIncidentPrefixedId { get; set; }
        public string DestinationIncidentPrefixedId { get; set; }
    }
}
