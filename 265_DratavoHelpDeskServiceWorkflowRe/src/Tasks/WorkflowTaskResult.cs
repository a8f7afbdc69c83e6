namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Outcome of a workflow task.
    /// </summary>
    public class WorkflowTaskResult : IWorkflowTaskResult
    {
        public bool Success { get; set; }

        public object Output { get; set; }
    }
}
