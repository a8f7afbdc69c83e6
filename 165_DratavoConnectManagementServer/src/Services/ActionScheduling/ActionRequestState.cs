/*
 * Lists the states an action request can be in.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public enum ActionRequestState
{
    InProgress,
    Processed,
    Failed,
    Disposed
}
