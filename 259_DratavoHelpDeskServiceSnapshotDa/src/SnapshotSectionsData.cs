using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{
    /// <summary>
    /// A strongly typed entity.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public class SnapshotSectionsData
    {
        #region Properties

        public int SnapshotId { get; set; }

        public string DataKey { get; set; }

        public string Data { get; set; }
        #endregion
    }
}
