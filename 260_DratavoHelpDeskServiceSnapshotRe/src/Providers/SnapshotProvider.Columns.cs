namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    using Dratavo.HelpDesk.Service.Snapshot.Database.Interface;

    public partial class SnapshotProvider
    {
        /// <summary>
        /// The columns an update leaves as stored: the given ones; every other updateable column is written.
        /// </summary>
        private static SnapshotDataColumns IgnoreUpdateableColumnsExcept(SnapshotDataColumns columns)
        {
            return columns;
        }
    }
}
