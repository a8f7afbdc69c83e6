using System;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
///  Devices Drag DropOptions
///  The value is a flag to define the drag and drop options to copy or to move
/// </summary>
[Flags]
public enum DevicesDragDropOption
{
    /// <summary>
    /// None
    /// </summary>
    None =0,

    /// <summary>
    /// Move
    /// </summary>
    Move =1,

    /// <summary>
    /// Copy
    /// </summary>
    Copy = 2,

    /// <summary>
    /// Both
    /// </summary>
    Both = Move | Copy,
}
