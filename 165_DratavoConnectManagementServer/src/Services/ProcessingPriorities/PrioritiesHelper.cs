/*
 * Replaces the current execution context with a new one that carries only the given priority.
 */
using Dratavo.Connect.Common.ProcessingPriorities;

namespace Dratavo.Connect.ManagementServer.Services.ProcessingPriorities
{
    public static class PrioritiesHelper
    {
        public static void SetAnonymousPriority(IExecutionContextService executionContextService, Priorities priority)
        {
            executionContextService.DefineExecutionContext(new Utilities.ExecutionContext { Priority = priority });
        }
    }
}
