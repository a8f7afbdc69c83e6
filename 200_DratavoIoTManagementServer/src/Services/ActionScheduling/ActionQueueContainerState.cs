/*
 * Queue container states stored as a byte; Pending is zero and so the default.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling;

public enum ActionQueueContainerState : byte
{
    Pending,
    Processing,
    Failed
}
