namespace Dratavo.Connect.ManagementServer.DataStructures.AuditLogging
{
    /// <summary>
    /// Entity for storing audit log events.
    /// </summary>
    public class AuditLogEvent
    {
        /// <summary>
        /// Gets or sets the unique identifier for the audit log event.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the event occurred.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the user identifier of the user who performed the action.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the type of action performed (Generate, Edit, Delete, Renew).
        /// </summary>
        public AuditAction Action { get; set; }

        /// <summary>
        /// Gets or sets the type of resource being acted upon (Device, Template, Certificate, etc.).
        /// </summary>
        public AuditSource Source { get; set; }

        /// <summary>
        /// Gets or sets the IP address from which the user connected.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets or sets the description providing human-readable context about the action.
        /// </summary>
        public string Decription { get; set; }

        /// <summary>
        /// Gets or sets the serialized JSON of old values before change (for Edit action).
        /// </summary>
        public string OldValue { get; set; }

        /// <summary>
        /// Gets or sets the serialized JSON of new values after change (for Edit action).
        /// </summary>
        public string NewValue { get; set; }
    }
}
