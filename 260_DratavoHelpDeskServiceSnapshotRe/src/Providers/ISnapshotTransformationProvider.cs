using System.Collections.Generic;

using Dratavo.HelpDesk.Service.Contracts.Snapshot;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    /// <summary>
    /// Represents a set of methods for transforming specific sections of a snapshot.
    /// </summary>
    public interface ISnapshotTransformationProvider
    {
        /// <summary>
        /// Calling specific methods to transform the specific sections of a snapshot.
        /// </summary>
        SnapshotModel TransformSnapshot(SnapshotModel snapshot, Dictionary<string, string> sections);
    }
}
