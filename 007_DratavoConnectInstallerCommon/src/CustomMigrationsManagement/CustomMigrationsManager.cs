using System.Reflection;

namespace Dratavo.Connect.Installer.Common.CustomMigrationsManagement
{
    /// <summary>
    /// Marks an <see cref="IMigration"/> with its order number and the database it migrates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class CustomMigrationAttribute : Attribute
    {
        public CustomMigrationAttribute(uint order, string databaseName)
        {
            Order = order;
            DatabaseName = databaseName;
        }

        public uint Order { get; }

        public string DatabaseName { get; }
    }

    /// <summary>
    /// What a migration gets to work with: the database connection string and why it runs.
    /// </summary>
    public class MigrationContext
    {
        public MigrationContext(string connectionString, ApplyingMode applyingMode)
        {
            ConnectionString = connectionString;
            ApplyingMode = applyingMode;
        }

        public string ConnectionString { get; }

        public ApplyingMode ApplyingMode { get; }
    }

    /// <summary>
    /// Finds the <see cref="IMigration"/> classes of this assembly marked for a database and applies them in their order.
    /// </summary>
    public class CustomMigrationsManager
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<CustomMigrationsManager>();

        private readonly InstallerEncryptor installerEncryptor;

        public CustomMigrationsManager(InstallerEncryptor installerEncryptor)
        {
            this.installerEncryptor = installerEncryptor;
        }

        public async Task ApplyAsync(string connectionString, string databaseName, ApplyingMode applyingMode)
        {
            var migrations = typeof(CustomMigrationsManager).Assembly.GetTypes()
                .Where(t => typeof(IMigration).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (type: t, attribute: t.GetCustomAttribute<CustomMigrationAttribute>()))
                .Where(m => m.attribute != null && string.Equals(m.attribute.DatabaseName, databaseName, StringComparison.OrdinalIgnoreCase))
                .OrderBy(m => m.attribute.Order)
                .Select(m => (IMigration)Activator.CreateInstance(m.type, nonPublic: true))
                .ToList();

            var context = new MigrationContext(connectionString, applyingMode);
            foreach (var migration in migrations)
            {
                Log.Information("Applying custom migration {MigrationId} to {DatabaseName} ({ApplyingMode})", migration.MigrationId, databaseName, applyingMode);
                await migration.ApplyAsync(context).ConfigureAwait(false);
            }
        }
    }
}
