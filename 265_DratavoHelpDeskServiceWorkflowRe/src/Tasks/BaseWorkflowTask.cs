using System.Security.Claims;
using Dratavo.HelpDesk.Framework.Security.Clients;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// A step of a workflow, run for the identity that started it; the token generator signs that identity's calls
    /// to other services.
    /// </summary>
    public abstract class BaseWorkflowTask
    {
        protected BaseWorkflowTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator)
        {
            Identity = identity;
            TokenGenerator = tokenGenerator;
        }

        protected ClaimsIdentity Identity { get; }

        protected ITokenGenerator TokenGenerator { get; }

        /// <summary>
        /// Runs the task.
        /// </summary>
        public abstract IWorkflowTaskResult Execute();
    }
}
