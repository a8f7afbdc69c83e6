namespace Dratavo.HelpDesk.Service.Contracts.Snapshot
{
    /// <summary>
    /// A named value of a snapshot section, with its display caption.
    /// </summary>
    public class SnapshotProperty
    {
        public SnapshotProperty()
        {
        }

        public SnapshotProperty(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public string Value { get; set; }

        public string ResourceCaption { get; set; }

        public SnapshotProperty Clone()
        {
            return (SnapshotProperty)MemberwiseClone();
        }
    }
}
