using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Reporter;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using Dratavo.HelpDesk.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task for building the ticket watch list from its reporter and assignee.
    /// </summary>
    /// <seealso cref="Dratavo.HelpDesk.Service.Workflow.RestApi.Tasks.BaseWorkflowTask" />
    public class AddToWatchListTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AddToWatchListTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="AddToWatchListTask" /> class.
        /// </summary>
        /// <param name="reporterService">Implementation of the reporter service, used to retrieve reporter information.</param>
        /// <param name="identity">The creator.</param>
        /// <param name="tokenGenerator">The token generator.</param>
        public AddToWatchListTask(IReporterService reporterService, ClaimsIdentity identity, ITokenGenerator tokenGenerator)
            : base(identity, tokenGenerator)
        {
            ReporterService = reporterService;
        }

        /// <summary>
        /// Gets or sets the reporter.
        /// </summary>
        /// <value>
        /// The reporter.
        /// </value>
        public ReporterModel Reporter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Assignee
        /// </summary>
        public UserInfoModel Assignee { get; set; }
        /// <summary>
        /// Gets or sets the watch list
        /// </summary>
        public IList<string> WatchList { get; set; }

        /// <summary>
        /// Gets or sets the reporter service.
        /// </summary>
        /// <value>
        /// The reporter service.
        /// </value>
        public IReporterService ReporterService
        {
            get;
            set;
        }
        /// <summary>
        /// holds the operation user id
        /// </summary>
        public int OperationUserId { get; set; }

        /// <summary>
        /// When overridden in a derived class, executes when the workflow task is invoked.
        /// </summary>
        /// <returns>
        /// The result of the workflow task.
        /// </returns>
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // Only fails when both people are missing; either one alone is enough to build a list,
            // though the message mentions only the reporter.
            if (Reporter == null && Assignee == null)
            {
                throw new WorkflowParameterException("Reporter is missing");
            }

            var workflowTaskResult = new WorkflowTaskResult
            {
                Success = false
            };

            // A caller may pre-seed the watch list; new addresses are appended to it rather than
            // replacing it.
            if (WatchList == null)
            {
                WatchList = new List<string>();
            }

            // The user who made the change is not notified of their own change; blank or
            // whitespace emails are skipped too.
            if (Reporter != null && !string.IsNullOrWhiteSpace(Reporter.Email) && Reporter.ReporterId != OperationUserId)
            {
                WatchList.Add(Reporter.Email);
            }
            if (Assignee != null && !string.IsNullOrWhiteSpace(Assignee.Email) && Assignee.UserInfoId != OperationUserId)
            {
                WatchList.Add(Assignee.Email);
            }

            workflowTaskResult.Success = true;
            // Distinct removes the duplicate when reporter and assignee share an email, e.g. two
            // adds of the same address give a one-item output. WatchList itself keeps the
            // duplicate.
            workflowTaskResult.Output = WatchList.Distinct().ToList();

            Log.TraceEnd();
            return workflowTaskResult;
        }
    }
}
