using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.XsightIntegration;

/// <summary>
/// Request body for opening a ticket. The client fills this and serializes it with default
/// JsonSerializer options, so null members are still written out.
/// </summary>
class CreateTicket
{
    /// <summary>
    /// Id of the user opening the ticket.
    /// </summary>
    [DataMember(Name = "reporterPublicId")]
    public Guid? ReporterPublicId { get; set; }

    /// <summary>
    /// Title of the ticket
    /// </summary>
    [DataMember(Name = "title")]
    [StringLength(100)]
    public string? Title { get; set; }

    /// <summary>
    /// "Status id of the ticket, retrievable from audit/tickets/e/statuses",
    /// </summary>
    [DataMember(Name = "status")]
    [StringLength(20)]
    public string? Status { get; set; }

    /// <summary>
    /// "Priority id of the ticket, retrievable from audit/tickets/e/priorities",
    /// </summary>
    [DataMember(Name = "priority")]
    [StringLength(20)]
    public string? Priority { get; set; }

    /// <summary>
    /// Optional. Id of the assigned user. If not specified, the assignee is chosen automatically,
    /// </summary>
    [DataMember(Name = "assigneePublicId")]
    public Guid? AssigneePublicId { get; set; }

    /// <summary>
    /// Detailed description of the ticket
    /// </summary>
    [DataMember(Name = "description")]
    [StringLength(4000)]
    public string? Description { get; set; }

    /// <summary>
    /// "Ticket submission method id, retrievable from audit/tickets/e/submissionMethods",
    /// </summary>
    [DataMember(Name = "reportedMethod")]
    [StringLength(20)]
    public string? ReportedMethod { get; set; }

    /// <summary>
    /// Optional. The context (such as an alert) of the ticket.
    /// </summary>
    [DataMember(Name = "activityId")]
    public int? ActivityId { get; set; }

    /// <summary>
    /// ID of the ticket assignee user group.
    /// </summary>
    [DataMember(Name = "groupId")]
    public int? GroupId { get; set; }

    /// <summary>
    /// Optional. A list of the devices (as specified in Console) to attach to the ticket
    /// </summary>
    [DataMember(Name = "associatedDeviceIds")]
    public IEnumerable<string>? AssociatedDeviceIds { get; set; }
}

/// <summary>
/// A ticket as the service returns it. Responses are read with case-insensitive matching, and
/// unknown members are skipped, so extra fields in the reply do not cause errors.
/// </summary>
public class GetTicket
{
    /// <summary>
    /// Ticket id without application prefix
    /// </summary>
    [DataMember(Name = "ticketId")]
    [StringLength(25)]
    public string? TicketId { get; set; }

    /// <summary>
    /// Ticket id with application prefix (ex: CU00001).
    /// </summary>
    [DataMember(Name = "prefixedTicketId")]
    [StringLength(25)]
    public string? PrefixedTicketId { get; set; }

    /// <summary>
    /// Optional. A list of ticket activities, such as comments.
    /// </summary>
    [DataMember(Name = "activities")]
    public IEnumerable<object>? Activities { get; set; }

    /// <summary>
    /// Id of the user opening the ticket.
    /// </summary>
    [DataMember(Name = "reporterPublicId")]
    public Guid? ReporterPublicId { get; set; }

    /// <summary>
    /// Title of the ticket
    /// </summary>
    [DataMember(Name = "title")]
    [Required]
    [StringLength(100)]
    public string? Title { get; set; }

    /// <summary>
    /// "Status id of the ticket, retrievable from audit/tickets/e/statuses",
    /// </summary>
    [DataMember(Name = "status")]
    [StringLength(20)]
    public string? Status { get; set; }

    /// <summary>
    /// "Priority id of the ticket, retrievable from audit/tickets/e/priorities",
    /// </summary>
    [DataMember(Name = "priority")]
    [StringLength(20)]
    public string? Priority { get; set; }

    /// <summary>
    /// Optional. Id of the assigned user. If not specified, the assignee is chosen automatically,
    /// </summary>
    [DataMember(Name = "assigneePublicId")]
    public Guid? AssigneePublicId { get; set; }

    /// <summary>
    /// Detailed description of the ticket
    /// </summary>
    [DataMember(Name = "description")]
    [StringLength(4000)]
    public string? Description { get; set; }

    /// <summary>
    /// "Ticket submission method id, retrievable from audit/tickets/e/submissionMethods",
    /// </summary>
    [DataMember(Name = "reportedMethod")]
    [StringLength(20)]
    public string? ReportedMethod { get; set; }

    /// <summary>
    /// Creation date of the ticket
    /// </summary>
    [DataMember(Name = "creationDate")]
    public DateTime CreationDate { get; set; }

    /// <summary>
    /// Id of the user who created the ticket.
    /// </summary>
    [DataMember(Name = "creationUserPublicId")]
    public Guid? CreationUserPublicId { get; set; }

    /// <summary>
    /// Last update of the ticket.
    /// </summary>
    [DataMember(Name = "updateDate")]
    public DateTime UpdateDate { get; set; }

    /// <summary>
    /// Submission date of the ticket.
    /// </summary>
    [DataMember(Name = "submissionDate")]
    public DateTime? SubmissionDate { get; set; }

    /// <summary>
    /// Resolution date of the ticket.
    /// </summary>
    [DataMember(Name = "resolutionDate")]
    public DateTime? ResolutionDate { get; set; }

    /// <summary>
    /// Id of the user who resolved the ticket.
    /// </summary>
    [DataMember(Name = "resolutionUserPublicId")]
    public Guid? ResolutionUserPublicId { get; set; }

    /// <summary>
    /// Resolution target date of the ticket.
    /// </summary>
    [DataMember(Name = "resolutionTargetDate")]
    public DateTime? ResolutionTargetDate { get; set; }

    /// <summary>
    /// "Optional. The context (such as an alert) of the ticket.",
    /// </summary>
    [DataMember(Name = "activityId")]
    public int ActivityId { get; set; }

    /// <summary>
    /// Ticket tag. Tags are web-only metadata added to a ticket to mark it for certain conditions or improve search results.
    /// </summary>
    [DataMember(Name = "tag")]
    [StringLength(50)]
    public string? Tag { get; set; }

    /// <summary>
    /// Optional. Indicate if a ticket is deleted.
    /// </summary>
    [DataMember(Name = "isDeleted")]
    public bool? IsDeleted { get; set; }

    /// <summary>
    /// ID of the ticket assignee user group.
    /// </summary>
    [DataMember(Name = "groupId")]
    public int GroupId { get; set; }

    /// <summary>
    /// Optional. Custom fields (extended properties) related to the ticket
    /// </summary>
    public IEnumerable<string>? Fields { get; set; }

    /// <summary>
    /// Optional. A list of the actions (workflow state transitions) that the calling user is authorized to apply to the ticket.
    /// </summary>
    [DataMember(Name = "allowableActions")]
    public string? AllowableActions { get; set; }

    /// <summary>
    /// Optional. A list of the properties to not include (filter out) of the results.
    /// "filteredFields":"PrefixedTicketId",
    /// </summary>
    [DataMember(Name = "filteredFields")]
    public string? FilteredFields { get; set; }

    /// <summary>
    /// Optional. The date before which the ticket must be resolved.
    /// </summary>
    [DataMember(Name = "dueDate")]
    public DateTime? DueDate { get; set; }

    /// <summary>
    /// Optional. True if the reporter of the ticket gets notifications.
    /// </summary>
    [DataMember(Name = "isReporterSubscribed")]
    public bool IsReporterSubscribed { get; set; } = true;

    /// <summary>
    /// Optional. True if the assignee of the ticket gets notifications.
    /// </summary>
    [DataMember(Name = "isAssigneeSubscribed")]
    public bool IsAssigneeSubscribed { get; set; } = true;
}

/// <summary>
/// One page of a device ticket search. Total counts every match, so it can be larger than the
/// number of entries in Results when skip and take are used.
/// </summary>
public class TicketSearchResult
{
    /// <summary>
    /// total number of matching tickets
    /// </summary>
    [DataMember(Name = "total")]
    public int Total { get; set; }

    /// <summary>
    /// list of matching tickets
    /// </summary>
    [DataMember(Name = "results")]
    public List<GetTicket> Results { get; set; }
}

/// <summary>
/// Token response from the account token endpoint. It is read with default options, so only the
/// exact snake_case names given in JsonPropertyName are bound.
/// </summary>
class Token
{
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("token_type")]
    public string? TokenType { get; set; }

    /// <summary>
    /// Lifetime of the access token in seconds. The client subtracts a safety margin from it before
    /// caching, so 3600 here means the token is reused for 3570 seconds.
    /// </summary>
    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }

    /// <summary>
    /// Received but never sent back. Renewal always signs in again with the password grant.
    /// </summary>
    [JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; set; }

    [JsonPropertyName("scope")]
    public string? Scope { get; set; }
}
