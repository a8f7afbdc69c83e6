/*
 * Holds one shared read-only default priority, set to Maintenance.
 */
namespace Dratavo.Connect.Common.ProcessingPriorities
{
    public static class PriorityDefault
    {
        public static readonly Priorities Value = Priorities.Maintenance;
    }
}
