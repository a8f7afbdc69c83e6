/*
 * Display location: VisualBoard at zero and Dashboard at one.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum DisplayedOn
    {
        VisualBoard,
        Dashboard
    }
}
