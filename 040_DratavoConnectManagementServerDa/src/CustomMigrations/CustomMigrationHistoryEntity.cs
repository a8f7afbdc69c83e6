namespace Dratavo.Connect.ManagementServer.DataStructures.CustomMigrations
{
    /// <summary>
    /// One applied custom (non-EF) migration, kept in the _CustomMigrationHistory table.
    /// </summary>
    public class CustomMigrationHistoryEntity
    {
        public int Id { get; set; }
        public string MigrationId { get; set; }
    }
}
