using System;
using System.Data.SqlClient;
using System.CodeDom.Compiler;

namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    #region IncidentTicketData

    /// <summary>
    /// This class is the entity for the IncidentTicket table. 
    /// </summary>	
	[Serializable]
	[GeneratedCode("NG Code Generator", "1.0")]
	public class IncidentTicketData
	{
		
		#region Fields

		private DateTime _creationDate;
		private DateTime _updateDate;
		private DateTime? _submissionDate;
		private DateTime? _resolutionDate;
		private DateTime? _resolutionTargetDate;
		private int _incidentTicketId;
		private int? _assigneeId;
		private int _reporterId;
		private int? _creationUserId;
		private int? _resolutionUserId;
		private bool? _isDeleted;
		private bool _isReporterSubscribed = false;
		private bool _isAssigneeSubscribed = false;
		private string _prefixedId;
		private string _title;
		private string _status;
		private string _priority;
		private string _assignee;
		private string _description;
		private string _reportedMethod;
		private string _creationUser;
		private string _resolutionUser;
		private string _tag;
	    private int _activityId;
	    private int _groupId;

	    #endregion

		#region Definition of properties

        /// <summary>
        /// This corresponds to the "CreationDate" field in the "IncidentTicket" table.
        /// </summary>
		public DateTime CreationDate
		{
			get { return _creationDate; }
			set { _creationDate = value; }
		}

        /// <summary>
        /// This corresponds to the "UpdateDate" field in the "IncidentTicket" table.
        /// </summary>
		public DateTime UpdateDate
		{
			get { return _updateDate; }
			set { _updateDate = value; }
		}

        /// <summary>
        /// This corresponds to the "SubmissionDate" field in the "IncidentTicket" table.
        /// </summary>
		public DateTime? SubmissionDate
		{
			get { return _submissionDate; }
			set { _submissionDate = value; }
		}

        /// <summary>
        /// This corresponds to the "ResolutionDate" field in the "IncidentTicket" table.
        /// </summary>
		public DateTime? ResolutionDate
		{
			get { return _resolutionDate; }
			set { _resolutionDate = value; }
		}

        /// <summary>
        /// This corresponds to the "ResolutionTargetDate" field in the "IncidentTicket" table.
        /// </summary>
		public DateTime? ResolutionTargetDate
		{
			get { return _resolutionTargetDate; }
			set { _resolutionTargetDate = value; }
		}

        /// <summary>
        /// This corresponds to the "IncidentTicketId" field in the "IncidentTicket" table.
        /// </summary>
		public int IncidentTicketId
		{
			get { return _incidentTicketId; }
			set { _incidentTicketId = value; }
		}

        /// <summary>
        /// This corresponds to the "AssigneeId" field in the "IncidentTicket" table.
        /// </summary>
		public int? AssigneeId
		{
			get { return _assigneeId; }
			set { _assigneeId = value; }
		}

        /// <summary>
        /// This corresponds to the "ReporterId" field in the "IncidentTicket" table.
        /// </summary>
		public int ReporterId
		{
			get { return _reporterId; }
			set { _reporterId = value; }
		}

        /// <summary>
        /// This corresponds to the "CreationUserId" field in the "IncidentTicket" table.
        /// </summary>
		public int? CreationUserId
		{
			get { return _creationUserId; }
			set { _creationUserId = value; }
		}

        /// <summary>
        /// This corresponds to the "ActivityId" field in the "IncidentTicket" table.
        /// </summary>
	    public int ActivityId
	    {
	        get { return _activityId; }
	        set { _activityId = value; }
	    }

        /// <summary>
        /// This corresponds to the "ResolutionUserId" field in the "IncidentTicket" table.
        /// </summary>
		public int? ResolutionUserId
		{
			get { return _resolutionUserId; }
			set { _resolutionUserId = value; }
		}

        /// <summary>
        /// This corresponds to the "IsDeleted" field in the "IncidentTicket" table.
        /// </summary>
		public bool? IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}

        /// <summary>
        /// This corresponds to the "IsReporterSubscribed" field in the "IncidentTicket" table.
        /// </summary>
		public bool IsReporterSubscribed
		{
			get { return _isReporterSubscribed; }
			set { _isReporterSubscribed = value; }
		}

        /// <summary>
        /// This corresponds to the "IsAssigneeSubscribed" field in the "IncidentTicket" table.
        /// </summary>
		public bool IsAssigneeSubscribed
		{
			get { return _isAssigneeSubscribed; }
			set { _isAssigneeSubscribed = value; }
		}

        /// <summary>
        /// This corresponds to the "PrefixedId" field in the "IncidentTicket" table.
        /// </summary>
		public string PrefixedId
		{
			get { return _prefixedId; }
			set { _prefixedId = value; }
		}

        /// <summary>
        /// This corresponds to the "Title" field in the "IncidentTicket" table.
        /// </summary>
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

        /// <summary>
        /// This corresponds to the "Status" field in the "IncidentTicket" table.
        /// </summary>
		public string Status
		{
			get { return _status; }
			set { _status = value; }
		}

        /// <summary>
        /// This corresponds to the "Priority" field in the "IncidentTicket" table.
        /// </summary>
		public string Priority
		{
			get { return _priority; }
			set { _priority = value; }
		}

        /// <summary>
        /// This corresponds to the "Assignee" field in the "IncidentTicket" table.
        /// </summary>
		public string Assignee
		{
			get { return _assignee; }
			set { _assignee = value; }
		}

        /// <summary>
        /// This corresponds to the "Description" field in the "IncidentTicket" table.
        /// </summary>
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

        /// <summary>
        /// This corresponds to the "ReportedMethod" field in the "IncidentTicket" table.
        /// </summary>
		public string ReportedMethod
		{
			get { return _reportedMethod; }
			set { _reportedMethod = value; }
		}

        /// <summary>
        /// This corresponds to the "CreationUser" field in the "IncidentTicket" table.
        /// </summary>
		public string CreationUser
		{
			get { return _creationUser; }
			set { _creationUser = value; }
		}

        /// <summary>
        /// This corresponds to the "ResolutionUser" field in the "IncidentTicket" table.
        /// </summary>
		public string ResolutionUser
		{
			get { return _resolutionUser; }
			set { _resolutionUser = value; }
		}

        /// <summary>
        /// This corresponds to the "Tag" field in the "IncidentTicket" table.
        /// </summary>
        [Obsolete("See HelpDesk.Service.Contracts.Ticket.TicketModel.cs")]
        public string Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

        /// <summary>
        /// Gets or sets the group identifier: The ID of the group the ticket belongs to.
        /// </summary>
        /// <value>
        /// The group identifier.
        /// </value>
	    public int GroupId
	    {
	        get
	        {
	            return _groupId;
	        }
	        set
	        {
	           _groupId = value;
	        }
	    }

        #endregion
	}
	
	#endregion
}
