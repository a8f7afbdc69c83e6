using System.Collections.Generic;

using Dratavo.HelpDesk.Service.Contracts.Snapshot;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    /// <summary>
    /// Represents the provider for work with a snapshot schema.
    /// </summary>
    public interface ISnapshotSchemaProvider
    {
        /// <summary>
        /// Creates a snapshot schema with default configuration.
        /// </summary>
        Dictionary<string, SnapshotSection> CreateSnapshotSchema();

        /// <summary>
        /// Creates a snapshot section instance for the specified section key.
        /// </summary>
        /// <param name="key">The section key.</param>
        SnapshotSection CreateSnapshotSection(string key);

        /// <summary>
        /// Gets the missing profile sections.
        /// </summary>
        IEnumerable<string> GetMissingResources();
    }
}
