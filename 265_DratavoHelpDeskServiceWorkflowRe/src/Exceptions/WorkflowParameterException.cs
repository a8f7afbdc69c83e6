using System;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Exceptions
{
    /// <summary>
    /// A workflow task was run without a parameter it needs.
    /// </summary>
    [Serializable]
    public class WorkflowParameterException : Exception
    {
        public WorkflowParameterException(string message)
            : base(message)
        {
        }
    }
}
