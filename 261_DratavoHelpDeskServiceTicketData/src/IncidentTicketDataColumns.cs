namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;

    /// <summary>
    /// This class is a generated data. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    [Flags]
    public enum IncidentTicketDataColumns : long
    {
        /// <summary>
        /// No columns.
        /// </summary>
        None            = 0,

        /// <summary>
        /// Ignore IncidentTicketId during updates.
        /// </summary>
        IncidentTicketId = 1L << 0,

        /// <summary>
        /// Ignore PrefixedId during updates.
        /// </summary>
        PrefixedId      = 1L << 1,

        /// <summary>
        /// Ignore Title during updates.
        /// </summary>
        Title           = 1L << 2,

        /// <summary>
        /// Ignore Status during updates.
        /// </summary>
        Status          = 1L << 3,

        /// <summary>
        /// Ignore Priority during updates.
        /// </summary>
        Priority        = 1L << 4,

        /// <summary>
        /// Ignore Assignee during updates.
        /// </summary>
        Assignee        = 1L << 5,

        /// <summary>
        /// Ignore AssigneeId during updates.
        /// </summary>
        AssigneeId      = 1L << 6,

        /// <summary>
        /// Ignore Description during updates.
        /// </summary>
        Description     = 1L << 7,

        /// <summary>
        /// Ignore ReporterId during updates.
        /// </summary>
        ReporterId      = 1L << 8,

        /// <summary>
        /// Ignore ReportedMethod during updates.
        /// </summary>
        ReportedMethod  = 1L << 9,

        /// <summary>
        /// Ignore CreationDate during updates.
        /// </summary>
        CreationDate    = 1L << 10,

        /// <summary>
        /// Ignore CreationUser during updates.
        /// </summary>
        CreationUser    = 1L << 11,

        /// <summary>
        /// Ignore CreationUserId during updates.
        /// </summary>
        CreationUserId  = 1L << 12,

        /// <summary>
        /// Ignore UpdateDate during updates.
        /// </summary>
        UpdateDate      = 1L << 13,

        /// <summary>
        /// Ignore ActivityId during updates.
        /// </summary>
        ActivityId      = 1L << 14,

        /// <summary>
        /// Ignore SubmissionDate during updates.
        /// </summary>
        SubmissionDate  = 1L << 15,

        /// <summary>
        /// Ignore ResolutionDate during updates.
        /// </summary>
        ResolutionDate  = 1L << 16,

        /// <summary>
        /// Ignore ResolutionUser during updates.
        /// </summary>
        ResolutionUser  = 1L << 17,

        /// <summary>
        /// Ignore ResolutionUserId during updates.
        /// </summary>
        ResolutionUserId = 1L << 18,

        /// <summary>
        /// Ignore ResolutionTargetDate during updates.
        /// </summary>
        ResolutionTargetDate = 1L << 19,

        /// <summary>
        /// Ignore IsDeleted during updates.
        /// </summary>
        IsDeleted       = 1L << 20,

        /// <summary>
        /// Ignore IsReporterSubscribed during updates.
        /// </summary>
        IsReporterSubscribed = 1L << 21,

        /// <summary>
        /// Ignore IsAssigneeSubscribed during updates.
        /// </summary>
        IsAssigneeSubscribed = 1L << 22,

        /// <summary>
        /// Ignore Tag during updates.
        /// </summary>
        Tag             = 1L << 23,

        /// <summary>
        /// Ignore GroupId during updates.
        /// </summary>
        GroupId         = 1L << 24,

        /// <summary>
        /// All columns.
        /// </summary>
        All             = -1L,
    }
}
