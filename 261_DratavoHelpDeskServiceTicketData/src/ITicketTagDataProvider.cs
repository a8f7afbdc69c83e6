namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.Collections.Generic;

    /// <summary>
    /// This interface represents the Ticket Tag data provider.
    /// </summary>
    public interface ITicketTagDataProvider
    {
        /// <summary>Insert a TicketTagData.</summary>
        /// <param name="value">An instance of <see cref="TicketTagData"/> to insert.</param>
        void Insert(TicketTagData value);
        
        /// <summary>Delete a <see cref="TicketTagData"/> from the database.</summary>
        /// <param name="incidentTicketId">The incident ticket id of the TicketTag to delete</param>
        /// <param name="tagId">The Tag id of the TicketTag to delete</param>
        void Delete(int? incidentTicketId, int? tagId);

        /// <summary>Returns the <see cref="TicketTagData"/>, that represents the relationship.</summary>
        /// <param name="incidentTicketId">The incident ticket id of the associated ticket</param>
        /// <param name="tagId">The Tag id of the associated Tag</param>
        /// <returns>Returns the <see cref="TicketTagData"/>.</returns>
        TicketTagData GetTicketTagAssociation(int? incidentTicketId, int? tagId);

        /// <summary>Get a TicketTag from the database.</summary>
        /// <param name="incidentTicketId">The incident ticket id of the TicketTag to fetch</param>
        /// <returns>all TicketTags belonging to the ticket</returns>
        ICollection<TicketTagData> GetByTicketId(int incidentTicketId);
        
        /// <summary>Delete All <see cref="TicketTagData"/> from the database for this tag.</summary>
        /// <param name="tagId">The tag id of the TicketTags to delete</param>
        void Delete(int tagId);

        /// <summary>Get a TicketTag from the database.</summary>
        /// <param name="tagId">The Tag Id of the TicketTag to fetch</param>
        /// <returns>all TicketTags mapped to the parent Tag</returns>
        ICollection<TicketTagData> GetByTagId(int? tagId);

        /// <summary>
        /// Get a list of Ticket tags for each of the tickets
        /// </summary>
        /// <param name="filter">The ids of the tickets for which the tag needs to be fetched</param>
        /// <returns>collection of Tickettag info for the tickets</returns>
        ICollection<TicketTagDataWrapper> GetByPrefixedTicketIds(params string[] filter);

        /// <summary>
        /// Delete all the tags for the tickets
        /// </summary>
        /// <param name="incidentTicketId">The id of the ticket</param>
        void DeleteByTicketId(int incidentTicketId);
    }
}
