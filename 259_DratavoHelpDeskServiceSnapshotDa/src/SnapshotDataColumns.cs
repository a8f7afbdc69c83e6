using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{
    /// <summary>
    /// Represents the columns in the Snapshot table.
    /// </summary>
    [Flags]
    [GeneratedCode("NG Code Generator", "1.0")]
    public enum SnapshotDataColumns : long
    {
        /// <summary>
        /// Represents ALL the columns in the Snapshot table.
        /// </summary>
        All = -1,

        /// <summary>
        /// Represents NO columns in the Snapshot table.
        /// </summary>
        None = 0,

        SnapshotId = 1,

        DeviceId = 2,

        Kind = 4,

        Family = 8,

        McDeviceId = 16,

        McConnectionId = 32,

        SnapshotDate = 64,

        IsSaved = 128,

        /// <summary>
        /// The time of the last update.
        /// </summary>
        LastUpdateTime = 256
    }
}
