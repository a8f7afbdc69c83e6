/*
 * Exposes the current caller's token user, remote IP address and optional processing priority.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public interface IExecutionContext
    {
        TokenUser User { get; }
        string RemoteIpAddress { get; }
        Priorities? Priority { get; }
    }
}
