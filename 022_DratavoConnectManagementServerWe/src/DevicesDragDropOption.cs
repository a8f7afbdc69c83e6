/*
 * Bit flags for drag-and-drop, where Both equals 3 (Move plus Copy).
 */
namespace Dratavo.Connect.ManagementServer.WebEntities;

[Flags]
public enum DevicesDragDropOption
{
    None = 0,
    Move = 1 << 0,
    Copy = 1 << 1,
    Both = Move + Copy
}
