using Serilog;
using Dratavo.Connect.ManagementServer.Cache.Orchestration;

namespace Dratavo.Connect.ManagementServer.Cache
{
    /// <summary>
    /// The ids 0, 1 and 2 come from declaration order, so reordering members changes their numeric
    /// values.
    /// </summary>
    internal enum DeviceInGroupOperationType
    {
        /// <summary>
        /// ID 0
        /// </summary>
        AddToGroup,
        /// <summary>
        /// id 1
        /// </summary>
        RemoveFromGroup,
        /// <summary>
        /// id 2
        /// </summary>
        RemoveFromEveryGroup
    }
}
