/*
 * Workflow task result interface that also exposes a settable Unity dependency container.
 */
using Unity;
namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Tasks
{
    public interface ISubWorkflowResult : IWorkflowTaskResult
    {
        IUnityContainer Container { get; set; }
    }
}
