/*
 * Canvas kinds: VisualBoard is 0, Dashboard implicitly 1 and Map explicitly 2.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum CanvasType
    {
        VisualBoard = 0,
        Dashboard,
        Map = 2,
    }
}
