using Dratavo.Connect.ManagementServer.DataStructures.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.AuditLogging
{
    /// <summary>
    /// Represents pagination options with filters for audit log events.
    /// </summary>
    public class AuditLogEventPageOptions : PageOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditLogEventPageOptions"/> class.
        /// </summary>
        /// <param name="fromDate">Filter events from this date (inclusive).</param>
        /// <param name="toDate">Filter events to this date (exclusive).</param>
        /// <param name="source">Filter by audit source.</param>
        /// <param name="userId">Filter by user identifier.</param>
        /// <param name="deletedUsersOnly">Filter to include only events from deleted users.</param>
        /// <param name="sortProperty">Name of property to sort records by.</param>
        /// <param name="sortAsc">Sort order of the records.</param>
        /// <param name="skip">Number of records to skip.</param>
        /// <param name="take">Number of records to take after skipping. Having value as non positive number is equivalent to taking all records.</param>
        public AuditLogEventPageOptions(
            DateTimeOffset? fromDate = null,
            DateTimeOffset? toDate = null,
            AuditSource? source = null,
            int? userId = null,
            bool deletedUsersOnly = false,
            string sortProperty = null,
            bool sortAsc = true,
            int skip = 0,
            int take = 0) : base(null, sortProperty, sortAsc, skip, take)
        {
            // The date range is half-open: FromDate is inclusive and ToDate exclusive, so
            // consecutive ranges such as midnight to midnight do not count an event twice. A null
            // filter applies no restriction. Take at or below zero returns all records, and the
            // base receives null as its first argument.
            FromDate = fromDate;
            ToDate = toDate;
            Source = source;
            UserId = userId;
            DeletedUsersOnly = deletedUsersOnly;
        }

        /// <summary>
        /// Gets or sets the start date for filtering audit log events (inclusive).
        /// </summary>
        public DateTimeOffset? FromDate { get; set; }

        /// <summary>
        /// Gets or sets the end date for filtering audit log events (exclusive).
        /// </summary>
        public DateTimeOffset? ToDate { get; set; }

        /// <summary>
        /// Gets or sets the audit source to filter by.
        /// </summary>
        public AuditSource? Source { get; set; }

        /// <summary>
        /// Gets or sets the user identifier to filter audit log events for a specific user.
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// Gets or sets whether to filter only events from deleted users.
        /// </summary>
        public bool DeletedUsersOnly { get; set; }
    }
}
