namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A ticket as sent for creation; unset values take the service defaults.
    /// </summary>
    [DataContract]
    public class DraftTicketModel
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "priority")]
        public string Priority { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "reportedMethod")]
        public string ReportedMethod { get; set; }

        /// <summary>
        /// reporterId, assigneeId and activityId are nullable, while TicketModel has plain ints for
        /// ReporterId and ActivityId. Null here leaves the value unset.
        /// </summary>
        [DataMember(Name = "reporterId")]
        public int? ReporterId { get; set; }

        [DataMember(Name = "assigneeId")]
        public int? AssigneeId { get; set; }

        [DataMember(Name = "activityId")]
        public int? ActivityId { get; set; }

        /// <summary>
        /// The device ids are plain strings. The model carries no DeviceAssociationModel objects.
        /// </summary>
        [DataMember(Name = "associatedDeviceIds")]
        public IEnumerable<string> AssociatedDeviceIds { get; set; }
    }
}
