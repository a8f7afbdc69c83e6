using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;

namespace Dratavo.HelpDesk.Utility.DatabaseMigration
{
    /// <summary>
    /// Provider which handle all ticket migration functionality
    /// </summary>
    public class TicketMigrationProvider : ITicketMigrationProvider
    {
        #region Constants

        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketMigrationProvider));

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the incident ticket data wrapper.
        /// </summary>
        /// <value>
        /// Incident Ticket Data Wrapper.
        /// </value>
        private IIncidentTicketDataWrapper IncidentTicketDataWrapper { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TicketMigrationProvider" /> class.
        /// </summary>
        /// <param name="incidentTicketDataProvider">The incident ticket data provider.</param>
        public TicketMigrationProvider(IIncidentTicketDataWrapper incidentTicketDataProvider)
        {
            IncidentTicketDataWrapper = incidentTicketDataProvider;
        }

        #endregion

        #region ITicketMigrationProvider Methods

        /// <summary>
        /// Gets all incident tickets.
        /// </summary>
        /// <returns>
        /// IEnumerable list of Incident Ticket Data.
        /// </returns>
        public IEnumerable<IncidentTicketData> GetAllTickets()
        {
            return IncidentTicketDataWrapper.GetAll().ToList();
        }

        /// <summary>
        /// Updates the incident ticket user information.
        /// </summary>
        /// <param name="incidentTicketData">The incident ticket data.</param>
        /// <param name="users">The users.</param>
        /// <returns>
        /// Updated Incident Ticket Data.
        /// </returns>
        public IncidentTicketData UpdateIncidentTicketUserInfo(IncidentTicketData incidentTicketData, IEnumerable<UserInfoModel> users)
        {
            // A new object holding only the ID is sent, so only the columns left enabled in the
            // mask are written.
            var updatedIncidentTicketData = new IncidentTicketData();
            updatedIncidentTicketData.IncidentTicketId = incidentTicketData.IncidentTicketId;

            // The mask starts with every flag set, and each cleared flag marks a column to write.
            // This means the later calls pass a mask of columns to update as cleared bits.
            IncidentTicketDataColumns updateColumns = ~IncidentTicketDataColumns.None;

            // A name with no case-insensitive match in the user list is left on the ticket as it
            // is, so users resolved for only some names still migrate the rest.
            if (!incidentTicketData.Assignee.IsNullOrEmpty()
                && users.FirstOrDefault(r => string.Equals(r.UserName, incidentTicketData.Assignee, StringComparison.OrdinalIgnoreCase)) is UserInfoModel assignee)
            {
                // The name column is always cleared to null, even when the ID is already set and
                // kept.
                updatedIncidentTicketData.Assignee = null;
                updateColumns &= ~IncidentTicketDataColumns.Assignee;

                // An existing ID is never overwritten; only a missing ID is filled in from the
                // resolved user.
                if (!incidentTicketData.AssigneeId.HasValue)
                {
                    updatedIncidentTicketData.AssigneeId = assignee.UserInfoId;
                    updateColumns &= ~IncidentTicketDataColumns.AssigneeId;
                }
            }

            if (!incidentTicketData.CreationUser.IsNullOrEmpty()
                && users.FirstOrDefault(r => string.Equals(r.UserName, incidentTicketData.CreationUser, StringComparison.OrdinalIgnoreCase)) is UserInfoModel creationUser)
            {
                updatedIncidentTicketData.CreationUser = null;
                updateColumns &= ~IncidentTicketDataColumns.CreationUser;

                if (!incidentTicketData.CreationUserId.HasValue)
                {
                    updatedIncidentTicketData.CreationUserId = creationUser.UserInfoId;
                    updateColumns &= ~IncidentTicketDataColumns.CreationUserId;
                }
            }

            if (!incidentTicketData.ResolutionUser.IsNullOrEmpty()
                && users.FirstOrDefault(r => string.Equals(r.UserName, incidentTicketData.ResolutionUser, StringComparison.OrdinalIgnoreCase)) is UserInfoModel resolutionUser)
            {
                updatedIncidentTicketData.ResolutionUser = null;
                updateColumns &= ~IncidentTicketDataColumns.ResolutionUser;

                if (!incidentTicketData.ResolutionUserId.HasValue)
                {
                    updatedIncidentTicketData.ResolutionUserId = resolutionUser.UserInfoId;
                    updateColumns &= ~IncidentTicketDataColumns.ResolutionUserId;
                }
            }

            // The update runs only if at least one flag was cleared. A ticket with no user names
            // is returned without a database call.
            if (!updateColumns.Equals(~IncidentTicketDataColumns.None))
            {
                try
                {
                    IncidentTicketDataWrapper.Update(updatedIncidentTicketData, updateColumns);
                }
                catch (Exception ex)
                {
                    Log.Error("Problem updating ticket record: " + incidentTicketData.IncidentTicketId + " with error message: " + ex.Message);
                    throw;
                }
            }

            // The returned object holds only the ID and the changed fields, not the full ticket.
            return updatedIncidentTicketData;
        }

        #endregion
    }
}
