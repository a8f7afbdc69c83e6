/*
 * Three container states; Pending is the zero value, so it is the default.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public enum ActionQueueContainerStates
    {
        Pending,
        Processing,
        FailedToStartProcessing
    }
}
