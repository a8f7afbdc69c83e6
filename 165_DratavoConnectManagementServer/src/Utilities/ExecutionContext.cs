/*
 * Carries a caller's user, remote IP address and priority. The copy constructor assigns all three
 * from another context, so later changes to this object's properties don't affect the source.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;

namespace Dratavo.Connect.ManagementServer.Utilities;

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
        User = context.User;
        RemoteIpAddress = context.RemoteIpAddress;
        Priority = context.Priority;
    }
}
