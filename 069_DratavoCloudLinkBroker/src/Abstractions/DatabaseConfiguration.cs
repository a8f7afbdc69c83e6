using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "DatabaseConfiguration" section.
    /// </summary>
    public sealed class DatabaseConfiguration
    {
        /// <summary>
        /// The protected SQL Server connection string.
        /// </summary>
        public StringEnvelope ConnectionString { get; set; }
    }
}
