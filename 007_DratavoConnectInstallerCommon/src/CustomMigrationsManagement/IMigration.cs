namespace Dratavo.Connect.Installer.Common.CustomMigrationsManagement
{
    /// <summary>
    /// Interface for custom database migrations.
    /// </summary>
    public interface IMigration
    {
        /// <summary>
        /// Gets the unique identifier for this migration.
        /// </summary>
        string MigrationId { get; }

        /// <summary>
        /// Applies the migration.
        /// </summary>
        /// <param name="context">Migration context containing database connection and installation info.</param>
        Task ApplyAsync(MigrationContext context);
    }
}
