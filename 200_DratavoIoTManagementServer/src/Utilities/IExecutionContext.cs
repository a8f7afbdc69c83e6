/*
 * Exposes the current caller's token user, remote IP address and optional processing priority.
 */
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ManagementServer.Services.OAuthHelpers;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public interface IExecutionContext
    {
        TokenUser User { get; }
        string RemoteIpAddress { get; }
        Priorities? Priority { get; }

    }
}
