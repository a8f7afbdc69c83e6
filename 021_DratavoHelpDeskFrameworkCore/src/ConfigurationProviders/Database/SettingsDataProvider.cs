namespace Dratavo.HelpDesk.Framework.Configuration.Database.Interface
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// The settings store in a service's SQL Server database (table Settings: Key, GroupId, UserInfoPublicId, Value).
    /// </summary>
    public sealed class SettingsDataProvider : ISettingsDataProvider
    {
        /// <summary>
        /// A null parameter matches only NULL columns, because "GroupId = NULL" is never true in
        /// SQL. So a null groupId reads the ungrouped row, not any group's row.
        /// </summary>
        private const string Scope = "[Key] = @Key AND ((@GroupId IS NULL AND GroupId IS NULL) OR GroupId = @GroupId) AND ((@UserInfoPublicId IS NULL AND UserInfoPublicId IS NULL) OR UserInfoPublicId = @UserInfoPublicId)";

        public SettingsDataProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        private string ConnectionString { get; }

        public bool TryGetValue(string key, int? groupId, Guid? userInfoPublicId, out string value)
        {
            var result = Execute("SELECT TOP 1 [Value] FROM [Settings] WHERE " + Scope, key, groupId, userInfoPublicId, null, command => command.ExecuteScalar());
            value = result as string;
            // A row whose Value is NULL returns false, the same as a missing row.
            return result != null && result != DBNull.Value;
        }

        public void SetValue(string key, int? groupId, Guid? userInfoPublicId, string value)
        {
            // The insert runs only when the update touched no row of the same scope.
            Execute("UPDATE [Settings] SET [Value] = @Value WHERE " + Scope + "; IF @@ROWCOUNT = 0 INSERT INTO [Settings] ([Key], GroupId, UserInfoPublicId, [Value]) VALUES (@Key, @GroupId, @UserInfoPublicId, @Value)",
                key, groupId, userInfoPublicId, value, command => command.ExecuteNonQuery());
        }

        public void Delete(string key, int? groupId, Guid? userInfoPublicId)
        {
            Execute("DELETE FROM [Settings] WHERE " + Scope, key, groupId, userInfoPublicId, null, command => command.ExecuteNonQuery());
        }

        private object Execute(string sql, string key, int? groupId, Guid? userInfoPublicId, string value, Func<SqlCommand, object> run)
        {
            // Each call opens its own connection and disposes it before returning.
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@Key", SqlDbType.NVarChar, 256).Value = key;
                command.Parameters.Add("@GroupId", SqlDbType.Int).Value = (object)groupId ?? DBNull.Value;
                command.Parameters.Add("@UserInfoPublicId", SqlDbType.UniqueIdentifier).Value = (object)userInfoPublicId ?? DBNull.Value;
                // Size -1 sends the value as nvarchar(max).
                command.Parameters.Add("@Value", SqlDbType.NVarChar, -1).Value = (object)value ?? DBNull.Value;
                connection.Open();
                return run(command);
            }
        }
    }
}
