namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.Collections.Generic;
    using System.Data.SqlClient;

    /// <summary>
    /// Interface for TicketDeviceDataWrapper class that provides all methods that related to TicketDevice
    /// </summary>
    public interface ITicketDeviceDataWrapper
    {
        /// <summary>Update a <see cref="TicketDeviceData"/></summary>
        /// <param name="value">The value to update.</param>
        /// <param name="ignoreColumns">Those columns to ignore during update.</param>
        void Update(TicketDeviceData value, TicketDeviceDataColumns ignoreColumns);

        /// <summary>Insert a TicketDeviceData.</summary>
        /// <param name="value">An instance of <see cref="TicketDeviceData"/> to insert.</param>
        void Insert(TicketDeviceData value);

        /// <summary>Gets the <see cref="TicketDeviceData"/></summary>
        /// <returns>Returns the <see cref="TicketDeviceData"/>, or null if none found.</returns>
        ICollection<TicketDeviceData> GetAll();

        /// <summary>Gets the <see cref="TicketDeviceDataWrapper"/></summary>
        /// <returns>Returns the <see cref="TicketDeviceDataWrapper"/>, or null if none found.</returns>
        ICollection<TicketDeviceDataWrapper> GetAllTicketsWithDevices();

        /// <summary>Gets the list of Tickets by ticket id.</summary>
        /// <param name="incidentTicketId">The ticket Id.</param>
        /// <returns>Returns the <see cref="TicketDeviceData"/>, or null if none found.</returns>
        ICollection<TicketDeviceData> GetByTicketId(int incidentTicketId);

        /// <summary>Gets the list of TicketDevice by Ticket Ids.</summary>
        /// <param name="filter">The filter list of ticket Ids.</param>
        /// <returns>Returns the <see cref="TicketDeviceData"/>, or null if none found.</returns>
        ICollection<TicketDeviceDataWrapper> GetByTicketIds(params string[] filter);

        /// <summary>Delete device entries in a TicketDevice database for a ticket</summary>
        /// <param name="incidentTicketId">The ticket id</param>
        void DeleteByTicketId(int incidentTicketId);

        /// <summary>
        /// Get a number of TicketDevices
        /// </summary>
        /// <param name="filter">The ids of the objects to process</param>
        /// <returns>TicketDevices</returns>
        ICollection<TicketDeviceData> GetSpecific(params int[] filter);

        /// <summary>Delete a <see cref="TicketDeviceData"/> from the database.</summary>
        /// <param name="ticketDeviceId">The primary key of the ticket device.</param>
        void Delete(int? ticketDeviceId);
    }
}
