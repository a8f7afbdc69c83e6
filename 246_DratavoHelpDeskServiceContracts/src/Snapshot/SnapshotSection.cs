namespace Dratavo.HelpDesk.Service.Contracts.Snapshot
{
    using System.Collections.Generic;

    /// <summary>
    /// A section of a snapshot: its properties, its child sections by key and, for a table, its rows (property key to
    /// value).
    /// </summary>
    public class SnapshotSection
    {
        public string Key { get; set; }

        public string ResourceCaption { get; set; }

        public Dictionary<string, SnapshotProperty> Properties { get; set; } = new Dictionary<string, SnapshotProperty>();

        public Dictionary<string, SnapshotSection> Sections { get; set; } = new Dictionary<string, SnapshotSection>();

        public IEnumerable<Dictionary<string, string>> Rows { get; set; }
    }
}
