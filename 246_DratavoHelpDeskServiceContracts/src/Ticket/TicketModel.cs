namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A help-desk ticket as the ticket service exchanges it.
    /// </summary>
    [DataContract]
    public class TicketModel
    {
        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }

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
        /// ReporterId is required as an int, but AssigneeId is nullable, so a ticket can have no
        /// assignee.
        /// </summary>
        [DataMember(Name = "reporterId")]
        public int ReporterId { get; set; }

        [DataMember(Name = "assigneeId")]
        public int? AssigneeId { get; set; }

        /// <summary>
        /// CreationDate and UpdateDate are not nullable, so a missing value reads as
        /// DateTime.MinValue.
        /// </summary>
        [DataMember(Name = "creationDate")]
        public DateTime CreationDate { get; set; }

        [DataMember(Name = "creationUserId")]
        public int? CreationUserId { get; set; }

        [DataMember(Name = "updateDate")]
        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// The submission and resolution dates are nullable. Null means the ticket has not reached
        /// that state.
        /// </summary>
        [DataMember(Name = "submissionDate")]
        public DateTime? SubmissionDate { get; set; }

        [DataMember(Name = "resolutionDate")]
        public DateTime? ResolutionDate { get; set; }

        [DataMember(Name = "resolutionUserId")]
        public int? ResolutionUserId { get; set; }

        [DataMember(Name = "resolutionTargetDate")]
        public DateTime? ResolutionTargetDate { get; set; }

        [DataMember(Name = "activityId")]
        public int ActivityId { get; set; }

        /// <summary>
        /// IsDeleted is nullable, unlike the other flags here. GetTickets uses
        /// includeDeletedTickets to decide whether deleted tickets appear.
        /// </summary>
        [DataMember(Name = "isDeleted")]
        public bool? IsDeleted { get; set; }

        [DataMember(Name = "isAssigneeSubscribed")]
        public bool IsAssigneeSubscribed { get; set; }

        [DataMember(Name = "isReporterSubscribed")]
        public bool IsReporterSubscribed { get; set; }

        /// <summary>
        /// GroupId is a plain int, so a ticket always carries one, and 0 when unset.
        /// </summary>
        [DataMember(Name = "groupId")]
        public int GroupId { get; set; }
    }
}
