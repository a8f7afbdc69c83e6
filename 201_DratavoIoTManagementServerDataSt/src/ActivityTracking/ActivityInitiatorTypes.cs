/*
 * Short-backed kinds of activity initiator, numbered implicitly from Unknown at zero through
 * ActionFiringService at four.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityInitiatorTypes : short
    {
        Unknown = 0,
        User,
        System,
        ActionWorkflowService,
        ActionFiringService,
    }
}
