/*
 * Workflow task result with a settable Unity container property, implementing ISubWorkflowResult.
 */
using Dratavo.HelpDesk.Framework.Task;
using Unity;
namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Tasks
{
    public class SubWorkflowResult : WorkflowTaskResult, ISubWorkflowResult
    {
        public IUnityContainer Container { get; set; }
    }
}
