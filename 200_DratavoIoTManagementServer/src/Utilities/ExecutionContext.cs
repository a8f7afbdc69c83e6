/*
 * Holds the caller data that travels with a unit of work: token user, remote IP address and
 * priority. The copy constructor takes all three values from any other IExecutionContext.
 */
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ManagementServer.Services.OAuthHelpers;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    /// <inheritdoc cref="IExecutionContext" />
    public class ExecutionContext : IExecutionContext
    {
        public TokenUser? User { get; set; }

        public string? RemoteIpAddress { get; set; }

        public Priorities? Priority { get; set; }

        public ExecutionContext()
        {
        }

        public ExecutionContext(IExecutionContext context)
        {
            User= context.User;
            RemoteIpAddress= context.RemoteIpAddress;
            Priority = context.Priority;
        }
    }
}
