using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{
    /// <summary>
    /// Represents the columns in the SnapshotData table.
    /// </summary>
    [Flags]
    [GeneratedCode("NG Code Generator", "1.0")]
    public enum SnapshotSectionDataColumns : long
    {
        /// <summary>
        /// Represents ALL the columns in the SnapshotData table.
        /// </summary>
        All = -1,

        /// <summary>
        /// Represents NO columns in the SnapshotData table.
        /// </summary>
        None = 0,

        SnapshotId = 1,

        DataKey = 2,

        Data = 4   
    }
}
