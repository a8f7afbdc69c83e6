namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.Collections.Generic;

    /// <summary>
    /// This interface represents a complete Data Providers.
    /// </summary>
    public interface IIncidentTicketDataWrapper
    {
        /// <summary>
        /// Update an IncidentTicket entity in the database.
        /// </summary>
        /// <param name="value">
        /// An instance of IncidentTicketData to use as the basis for update.
        /// </param>
        /// <param name="ignoreColumns">
        /// Columns to ignore during update.
        /// </param>
        void Update(IncidentTicketData value, IncidentTicketDataColumns ignoreColumns);

        /// <summary>
        /// Insert an IncidentTicket entity in the database.
        /// </summary>
        /// <param name="value">
        /// An instance of IncidentTicketData to use as the basis for insertion.
        /// </param>
        void Insert(IncidentTicketData value);

        /// <summary>Get all <see cref="IncidentTicketData"/> entries.</summary>
        /// <returns>An ICollection containing all <see cref="T:IncidentTicketData"/>.</returns>
        ICollection<IncidentTicketData> GetAll();

        /// <summary>Get a <see cref="IncidentTicketData"/> entry.</summary>
        /// <param name="id">The ticket prefixed ID</param>
        /// <param name="forUpdate">Indicates if this is a get-for-update</param>
        /// <returns>An IncidentTicketData</returns>
        IncidentTicketData GetByPrefixedId(string id, bool forUpdate);

        /// <summary>
        /// Get a number of IncidentTickets
        /// </summary>
        /// <param name="filter">The ids of the objects to process</param>
        /// <returns>IncidentTickets</returns>
        ICollection<IncidentTicketData> GetSpecific(params int[] filter);

        /// <summary>
        /// Get a number of IncidentTickets
        /// </summary>
        /// <param name="filter">The ids of the objects to process</param>
        /// <returns>IncidentTickets</returns>
        ICollection<IncidentTicketData> GetSpecificPrefixedIds(params string[] filter);

        /// <summary>Gets the tickets assigned to a user.</summary>
        /// <param name="assigneeId">The assignee id.</param>
        /// <returns>Returns the matching <see cref="IncidentTicketData"/> entries.</returns>
        ICollection<IncidentTicketData> GetByAssigneeId(int assigneeId);

        /// <summary>Gets the tickets created by a user.</summary>
        /// <param name="creationUserId">The creation user id.</param>
        /// <returns>Returns the matching <see cref="IncidentTicketData"/> entries.</returns>
        ICollection<IncidentTicketData> GetByCreationUserId(int creationUserId);

        /// <summary>Gets the tickets reported by a user.</summary>
        /// <param name="reporterId">The reporter id.</param>
        /// <returns>Returns the matching <see cref="IncidentTicketData"/> entries.</returns>
        ICollection<IncidentTicketData> GetByReporterId(int reporterId);

        /// <summary>Gets the tickets resolved by a user.</summary>
        /// <param name="resolutionUserId">The resolution user id.</param>
        /// <returns>Returns the matching <see cref="IncidentTicketData"/> entries.</returns>
        ICollection<IncidentTicketData> GetByResolutionUserId(int resolutionUserId);

        /// <summary>Update the passed list of entities</summary>
        /// <param name="entities">List of entities</param>        
        void Update(IEnumerable<IncidentTicketData> entities);

        /// <summary>
        /// Delete entry from the database
        /// </summary>
        /// <param name="incidentTicketId">ID</param>
        void Delete(int incidentTicketId);
    }
}
