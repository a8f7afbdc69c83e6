/*
 * Who started an activity, as short values numbered from 0: User is 1, System 2,
 * ActionWorkflowService 3 and ActionFiringService 4.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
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
