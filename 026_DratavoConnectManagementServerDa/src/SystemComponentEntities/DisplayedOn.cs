/*
 * Display target; Both is its own value 2, not a bit combination of 0 and 1.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum DisplayedOn
    {
        VisualBoard = 0,
        Dashboard,
        Both = 2,
    }
}
