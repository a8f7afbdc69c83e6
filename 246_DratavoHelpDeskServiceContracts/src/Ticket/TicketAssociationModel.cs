/*
 * Serializable contract for a link between tickets: a nullable association id, the linked ticket's
 * id and a free-form type string, under camel-case JSON names.
 */
namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A link from a ticket to another ticket.
    /// </summary>
    [DataContract]
    public class TicketAssociationModel
    {
        [DataMember(Name = "ticketAssociationId")]
        public int? TicketAssociationId { get; set; }

        [DataMember(Name = "associatedTicketId")]
        public string AssociatedTicketId { get; set; }

        [DataMember(Name = "associationType")]
        public string AssociationType { get; set; }
    }
}
