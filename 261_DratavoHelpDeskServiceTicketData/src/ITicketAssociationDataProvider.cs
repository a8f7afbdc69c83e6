namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.Collections.Generic;

    /// <summary>
    /// This interface represents the ticket association data provider.
    /// </summary>
    public interface ITicketAssociationDataProvider
    {

        /// <summary>Insert a TicketAssociationData.</summary>
        /// <param name="value">An instance of <see cref="TicketAssociationData"/> to insert.</param>
        void Insert(TicketAssociationData value);

        /// <summary>Update the TicketAssociationData list.</summary>
        /// <param name="entities">A list of <see cref="TicketAssociationData"/> to Update.</param>
        void Update(IEnumerable<TicketAssociationData> entities);

        /// <summary>Update a <see cref="TicketAssociationData"/>.</summary>
        /// <param name="value">The value to update.</param>
        /// <param name="ignoreColumns">Those columns to ignore during update.</param>
        void Update(TicketAssociationData value, TicketAssociationDataColumns ignoreColumns);

        /// <summary>Gets the associations of a ticket.</summary>
        /// <param name="incidentTicketId">The incident ticket id.</param>
        /// <returns>Returns the matching <see cref="TicketAssociationData"/> entries.</returns>
        ICollection<TicketAssociationData> GetByTicketId(int incidentTicketId);

        /// <summary>Delete a <see cref="TicketAssociationData"/> from the database.</summary>
        /// <param name="ticketAssociationId">The primary key of the ticket association.</param>
        void Delete(int? ticketAssociationId);

        /// <summary>
        /// Deletes the ticket association list
        /// </summary>
        /// <param name="entities">the list of ticket ids</param>
        void Delete(IEnumerable<int> entities);
        
        /// <summary>Deletes ticket association based on destination incident ticket id.</summary>
        /// <param name="incidentTicketId">The primary key for this Soft Tag Ticket associations.</param>
        void DeleteByTicketId(int incidentTicketId);
    }
}
