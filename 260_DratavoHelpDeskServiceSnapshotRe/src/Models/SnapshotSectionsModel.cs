namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Models
{
    /// <summary>
    /// Represents a set of serialized snapshot sections.
    /// </summary>
    public class SnapshotSectionsModel
    {
        /// <summary>
        /// Identifies the snapshot the serialized sections belong to.
        /// </summary>
        public int SnapshotId { get; set; }

        /// <summary>
        /// Holds the sections as one serialized string rather than separate fields.
        /// </summary>
        public string Data { get; set; }
    }
}
