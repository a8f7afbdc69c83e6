namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Outcome of a workflow task: whether it succeeded, and what it produced.
    /// </summary>
    public interface IWorkflowTaskResult
    {
        bool Success { get; set; }

        object Output { get; set; }
    }
}
