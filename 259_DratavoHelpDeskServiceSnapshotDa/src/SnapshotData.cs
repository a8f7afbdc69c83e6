using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{
    /// <summary>
    /// A strongly typed entity.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public class SnapshotData
    {
        #region Properties

        public int SnapshotId { get; set; }

        public string DeviceId { get; set; }

        public string Kind { get; set; }

        public string Family { get; set; }

        public string McDeviceId { get; set; }

        public int? McConnectionId { get; set; }

        public DateTime? SnapshotDate { get; set; }

        public bool? IsSaved { get; set; }

        #endregion
    }
}
