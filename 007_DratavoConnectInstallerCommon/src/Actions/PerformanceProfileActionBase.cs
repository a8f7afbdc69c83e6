using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common.Actions
{
    /// <summary>
    /// Applies a predefined performance profile to the database.
    /// </summary>
    public abstract class PerformanceProfileActionBase
    {
        /// <param name="profile">Which profile to apply.</param>
        public abstract Task ApplyProfileAsync(string connectionString, PerformanceProfileType profile, CancellationToken ct = default);
    }
}
