namespace Dratavo.HelpDesk.Service.Contracts.Snapshot
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The snapshot service: device snapshots taken from the management server.
    /// </summary>
    public interface ISnapshotService : IBasicConnection
    {
    }
}
