/*
 * Describe the tickets that the XSight REST API sends back, and the wrapper for a ticket search.
 * SearchTicketsByDevice reads a search reply as a TicketSearchResult, which holds a total count
 * and a list of GetTicket entries. CreateTicket reads its reply as a single GetTicket and takes
 * only its TicketId and GroupId from it. The StringLength and Required attributes declare length
 * limits and the one required field for validation that runs elsewhere; nothing in these classes
 * enforces them.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

#region Example payload in JSON
// {
//   "ticketId": "00000000010020102008",
//   "prefixedTicketId": "TKT-0000000010020102008",
//   "activities": [ ],
//   "reporterPublicId": "7af8a303-dfd0-4170-8c49-94eea4335a11",
//   "title": "ticket-title1",
//   "status": "1Open",
//   "priority": "3Low",
//   "isReporterSubscribed": true,
//   "assigneePublicId": "7af8a303-dfd0-4170-8c49-94eea4335a11",
//   "isAssigneeSubscribed": false,
//   "description": "Yaraaaa",
//   "reportedMethod": "Manual",
//   "creationDate": "2021-02-09T07:20:05.212Z",
//   "creationUserPublicId": "7af8a303-dfd0-4170-8c49-94eea4335a11",
//   "updateDate": "2021-02-09T07:20:06.137Z",
//   "submissionDate": null,
//   "resolutionDate": null,
//   "resolutionUserPublicId": null,
//   "resolutionTargetDate": null,
//   "activityId": 0,
//   "tag": "_",
//   "isDeleted": false,
//   "groupId": 17,
//   "fields": [],
//   "allowableActions": "rud",
//   "filteredFields": "",
//   "dueDate": null
// }

#endregion Example payload in JSON

namespace Dratavo.IoT.XsightIntegration {
    public class GetTicket {
        [StringLength(25)]
        [DataMember(Name = "ticketId")]
        public string? TicketId { get; set; }

        [StringLength(25)]
        [DataMember(Name = "prefixedTicketId")]
        public string? PrefixedTicketId { get; set; }

        /// <summary>
        /// The activity entries are kept as untyped objects, so their contents are not mapped to
        /// any class here.
        /// </summary>
        [DataMember(Name = "activities")]
        public IEnumerable<object>? Activities { get; set; }

        [DataMember(Name = "reporterPublicId")]
        public Guid? ReporterPublicId { get; set; }

        /// <summary>
        /// Title is the only property marked Required; it allows at most 100 characters.
        /// </summary>
        [DataMember(Name = "title")]
        [Required]
        [StringLength(100)]
        public string? Title { get; set; }

        [DataMember(Name = "status")]
        [StringLength(20)]
        public string? Status { get; set; }

        [DataMember(Name = "priority")]
        [StringLength(20)]
        public string? Priority { get; set; }

        [DataMember(Name = "assigneePublicId")]
        public Guid? AssigneePublicId { get; set; }

        [DataMember(Name = "description")]
        [StringLength(4000)]
        public string? Description { get; set; }

        [DataMember(Name = "reportedMethod")]
        [StringLength(20)]
        public string? ReportedMethod { get; set; }

        /// <summary>
        /// CreationDate and UpdateDate are not nullable, so a reply without these keys leaves them
        /// at DateTime.MinValue. The other dates are nullable, matching the nulls in the example
        /// payload.
        /// </summary>
        [DataMember(Name = "creationDate")]
        public DateTime CreationDate { get; set; }

        [DataMember(Name = "creationUserPublicId")]
        public Guid? CreationUserPublicId { get; set; }

        [DataMember(Name = "updateDate")]
        public DateTime UpdateDate { get; set; }

        [DataMember(Name = "submissionDate")]
        public DateTime? SubmissionDate { get; set; }

        [DataMember(Name = "resolutionDate")]
        public DateTime? ResolutionDate { get; set; }

        [DataMember(Name = "resolutionUserPublicId")]
        public Guid? ResolutionUserPublicId { get; set; }

        [DataMember(Name = "resolutionTargetDate")]
        public DateTime? ResolutionTargetDate { get; set; }

        /// <summary>
        /// ActivityId and GroupId are not nullable either; a missing key reads as 0. CreateTicket
        /// logs GroupId after a ticket is created.
        /// </summary>
        [DataMember(Name = "activityId")]
        public int ActivityId { get; set; }

        [DataMember(Name = "tag")]
        [StringLength(50)]
        public string? Tag { get; set; }

        [DataMember(Name = "isDeleted")]
        public bool? IsDeleted { get; set; }

        [DataMember(Name = "groupId")]
        public int GroupId { get; set; }

        /// <summary>
        /// Fields has no DataMember attribute, unlike the properties around it.
        /// </summary>
        public IEnumerable<string>? Fields { get; set; }

        /// <summary>
        /// Both subscription flags start as true, so a reply that leaves out either key reads as
        /// subscribed.
        /// </summary>
        [DataMember(Name = "isReporterSubscribed")]
        public bool IsReporterSubscribed { get; set; } = true;

        [DataMember(Name = "isAssigneeSubscribed")]
        public bool IsAssigneeSubscribed { get; set; } = true;

        [DataMember(Name = "allowableActions")]
        public string? AllowableActions { get; set; }

        [DataMember(Name = "filteredFields")]
        public string? FilteredFields { get; set; }

        [DataMember(Name = "dueDate")]
        public DateTime? DueDate { get; set; }

    }
    
    /// <summary>
    /// Total is the server's count of matches, and Results holds the rows returned. With skip and
    /// take set, Results can hold fewer rows than Total says.
    /// </summary>
    public class TicketSearchResult {
        [DataMember(Name = "total")]
        public int Total { get; set; }
         
        [DataMember(Name = "results")]
        public List<GetTicket>? Results { get; set; }
    }

}
