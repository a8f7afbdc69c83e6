/*
 * Runs ADO.NET commands against SQL Server for a certificate and file-store service. It stores
 * encryption keys, reads the newest active certificate and decrypts it with a BaseDataProtector,
 * and keeps the file-store ServiceInstances rows. It also reads and writes logging-service
 * settings, trims the logs table, and reports server configuration and login roles. Each method
 * opens its own SqlConnection from the connection string it is given and disposes it before
 * returning, so calls share no connection or transaction. The two "Content" methods first call
 * their matching "Encrypted" method, then decrypt the password before the content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Settings;
namespace Dratavo.IoT.Common;

public static partial class SQLHelper
{
    /// <summary>
    /// Inserts or updates the single key row matched by Name: if a row exists only Value changes,
    /// otherwise a new row is added. The INSERT lists no columns, so it depends on
    /// DataEncryptionKeys having exactly two columns in the order Name, Value.
    /// </summary>
    public static async Task AddOrUpdateEncryptionKeyAsync(string connectionString, string keyName, string keyValue)
    {
        var query = @"
                        IF EXISTS (SELECT * FROM DataEncryptionKeys WHERE [Name] = @Name) BEGIN
	                        UPDATE DataEncryptionKeys SET Value = @Value WHERE [Name] = @Name;
                        END ELSE BEGIN
                            INSERT INTO DataEncryptionKeys values (@Name, @Value)
                        END
                    ";

        await using var sqlConnection = new SqlConnection(connectionString);
        await sqlConnection.OpenAsync();

        await using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
        cmd.Parameters["@Name"].Value = keyName;

        cmd.Parameters.Add("@Value", SqlDbType.NVarChar);
        cmd.Parameters["@Value"].Value = keyValue;

        await cmd.ExecuteNonQueryAsync();

    }

    /// <summary>
    /// Returns the stored, still encrypted content and password plus the thumbprint of the most
    /// recently uploaded active certificate matching type and protocol. With several active
    /// matches, TOP(1) with the descending UploadedTimeStamp order picks the newest. When nothing
    /// matches, all three tuple items are null. The hard casts throw InvalidCastException if a
    /// matched row holds NULL in Password, Content or Thumbprint.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "", "", "")]
    public static async Task<(byte[] Content, string Password, string Thumbprint)> FetchActiveCertificateEncryptedAsync(
        string connStr, bool isFsDb, string component, string certificateType, string protocol)
    {
        var query = @"
                SELECT TOP(1) [Content], [Password], [Thumbprint] FROM [ConnectCertificates]
                WHERE
	                [IsActive] = 1 AND
	                [CertificateType] = @type AND [Protocol] = @protocol";
        // When isFsDb is true the query has no Component condition, so the component argument is
        // ignored for matching.
        if (!isFsDb)
        {
            query += " AND [Component] = @component";
        }

        // ORDER BY is appended after the optional Component clause because it must come last in
        // the statement.
        query += " ORDER BY [UploadedTimeStamp] DESC";
        await using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        await using var cmd = new SqlCommand(query, sqlConnection);

        // The @component parameter is added under the same condition as its clause, so the query
        // and the parameter list always agree.
        if (!isFsDb)
        {
            cmd.Parameters.Add("@component", SqlDbType.NVarChar);
            cmd.Parameters["@component"].Value = component;
        }

        cmd.Parameters.Add("@type", SqlDbType.NVarChar);
        cmd.Parameters["@type"].Value = certificateType;

        cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
        cmd.Parameters["@protocol"].Value = protocol;

        await using var reader = await cmd.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            var password = (string)reader["Password"];
            var content = (byte[])reader["Content"];
            var thumbprint = (string)reader["Thumbprint"];
            return (content, password, thumbprint);
        }

        // The component value is logged even when isFsDb made the query ignore it.
        Log.Warning("No such certificate found: Component={Component}, CertificateType={CertificateType}, Protocol={Protocol}",
            component, certificateType, protocol);
        return (null, null, null);
    }

    /// <summary>
    /// Lists every active certificate whose protocol is Http or Ssl as installer DTOs. The enum
    /// names are placed directly into the SQL text; they are constants, not caller input. Only
    /// ManagementServer adds a Component filter. For any other component value, rows of all
    /// components are returned, yet each DTO's Component is set to the passed value.
    /// </summary>
    [TestSqlCall("$connStrMainDb", ComponentType.ManagementServer)]
    public static async Task<List<CertificateInstallerDto>> GetActiveHttpConnectCertificatesAsync(string connectionString, ComponentType component)
    {
        var getActiveCertificateFromDb = $@"
                SELECT [CertificateType], [FileName], [Thumbprint], [Protocol], [RootCertificateThumbprint] FROM [ConnectCertificates]
                WHERE [IsActive] = 1 AND [Protocol] in ('{Protocol.Http}', '{Protocol.Ssl}')";

        if (component == ComponentType.ManagementServer)
        {
            // Concatenating the enum value inserts its name, so the filter becomes [Component] =
            // 'ManagementServer'.
            getActiveCertificateFromDb += @" AND [Component] = '" + ComponentType.ManagementServer + "'";
        }

        List<CertificateInstallerDto> result = new List<CertificateInstallerDto>();

        await using var sqlConnection = new SqlConnection(connectionString);
        await sqlConnection.OpenAsync();

        await using var cmd = new SqlCommand(getActiveCertificateFromDb, sqlConnection);
        await using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            // The nullable text columns are read with "as string", so a NULL gives a null
            // property. CertificateType and Protocol are hard-cast and parsed, so a NULL or
            // unparsable stored value throws and aborts the whole list.
            var certItem = new CertificateInstallerDto()
            {
                CertificateType = Enum.Parse<CertificateType>((string)reader["CertificateType"]),
                Thumbprint = reader["Thumbprint"] as string,
                RootThumbprint = reader["RootCertificateThumbprint"] as string,
                Component = component,
                FileName = reader["FileName"] as string,
                Protocol = Enum.Parse<Protocol>((string)reader["Protocol"])
            };
            result.Add(certItem);
        }

        return result;
    }

    /// <summary>
    /// Decrypts the newest matching certificate. A failed password decryption returns (null, null).
    /// A failed content decryption only logs a warning, and the method still returns whatever
    /// TryDecrypt wrote to its out value, together with the decrypted password.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "", "", "", "$baseDataProtector")]
    public static async Task<(byte[] Content, string Password)> FetchActiveCertificateContentAsync(
        string connStr, bool isFsDb, string component, string certificateType, string protocol, BaseDataProtector dataProtector)
    {
        // The thumbprint is discarded. When no row matched, the nulls from the lookup are passed
        // into TryDecrypt, and the result depends on how it handles null.
        var (content, encryptedPassword, _) = await FetchActiveCertificateEncryptedAsync(connStr, isFsDb, component, certificateType, protocol);

        if (!dataProtector.TryDecrypt(encryptedPassword, out var password))
        {
            Log.Warning("Fail to decrypt certificate password");
            return (null, null);
        }

        if (!dataProtector.TryDecrypt(content, out var decryptedContent))
        {
            Log.Warning("Fail to decrypt certificate content");
        }

        return (decryptedContent, password);
    }

    /// <summary>
    /// Same lookup as the isFsDb path of FetchActiveCertificateEncryptedAsync: newest active row by
    /// type and protocol, with no Component filter. Unlike that method, it logs nothing when no row
    /// matches.
    /// </summary>
    [TestSqlCall("$connStrFsDb", "", "", "")]
    public static async Task<(byte[] Content, string Password, string Thumbprint)> FetchActiveFsCertificateEncryptedAsync(
        string connStr, string certificateType, string protocol)
    {
        var query = @"
                SELECT TOP(1) Content, Password, Thumbprint FROM [ConnectCertificates]
                WHERE
	                IsActive = 1 AND
	                CertificateType = @type AND Protocol = @protocol
                ORDER BY UploadedTimeStamp DESC";

        await using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        await using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@type", SqlDbType.NVarChar);
        cmd.Parameters["@type"].Value = certificateType;

        cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
        cmd.Parameters["@protocol"].Value = protocol;

        await using var reader = await cmd.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            var password = (string)reader["Password"];
            var content = (byte[])reader["Content"];
            var thumbprint = (string)reader["Thumbprint"];
            return (content, password, thumbprint);
        }

        return (null, null, null);
    }

    /// <summary>
    /// File-store counterpart of FetchActiveCertificateContentAsync, with the same decryption order
    /// and failure handling.
    /// </summary>
    [TestSqlCall("$connStrFsDb", "", "", "", "$baseDataProtector")]
    public static async Task<(byte[] Content, string Password)> FetchActiveFsCertificateContentAsync(
        string connStr, string certificateType, string protocol, BaseDataProtector dataProtector)
    {
        var (content, encryptedPassword, _) = await FetchActiveFsCertificateEncryptedAsync(connStr, certificateType, protocol);

        if (!dataProtector.TryDecrypt(encryptedPassword, out var password))
        {
            Log.Warning("Fail to decrypt certificate password");
            return (null, null);
        }

        if (!dataProtector.TryDecrypt(content, out var decryptedContent))
        {
            Log.Warning("Fail to decrypt certificate content");
        }

        return (decryptedContent, password);
    }

    /// <summary>
    /// Creates or updates the ServiceInstances row keyed by ComponentId. The check and the write
    /// run inside one transaction. On any SQL error the CATCH block rolls back and rethrows, so the
    /// caller receives the exception and no partial change remains.
    /// </summary>
    public static async Task UpsertFsInstanceAsync(string connectionString, FileStoreServiceInstanceDto instance)
    {
        const string query = @"
                BEGIN TRY
                    BEGIN TRAN
                        IF EXISTS (SELECT NULL FROM [ServiceInstances] WHERE [ComponentId] = @ComponentId)
                        BEGIN
                            UPDATE [ServiceInstances]
                            SET [Host] = @Host,
                                [HttpsCertificateThumbprint] = @HttpsCertificateThumbprint,
                                [RootCertificateThumbprint] = @RootCertificateThumbprint,
                                [RemainingConfigUpdatesCount] = @RemainingConfigUpdatesCount,
                                [InstanceFqdn] = @InstanceFqdn,
                                [InstanceHttpsPort] = @InstanceHttpsPort
                            WHERE [ComponentId] = @ComponentId
                        END
                        ELSE
                        BEGIN
                            INSERT INTO [ServiceInstances] (
                                [ComponentId],
                                [Host],
                                [HttpsCertificateThumbprint],
                                [RootCertificateThumbprint],
                                [RemainingConfigUpdatesCount],
                                [InstanceFqdn],
                                [InstanceHttpsPort]
                            )
                            VALUES (
                                @ComponentId,
                                @Host,
                                @HttpsCertificateThumbprint,
                                @RootCertificateThumbprint,
                                @RemainingConfigUpdatesCount,
                                @InstanceFqdn,
                                @InstanceHttpsPort
                            )
                        END
                    COMMIT TRAN
                END TRY
                BEGIN CATCH
                    ROLLBACK TRAN;
                    THROW;
                END CATCH";

        await using var sqlConnection = new SqlConnection(connectionString);
        await sqlConnection.OpenAsync();

        await using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.AddWithValue("@ComponentId", instance.ComponentId);
        // AddWithValue with a C# null would make the parameter count as not supplied and fail the
        // command, so each optional field becomes DBNull.Value and is stored as SQL NULL.
        // ComponentId and RemainingConfigUpdatesCount are passed without that mapping.
        cmd.Parameters.AddWithValue("@Host", (object)instance.Host ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@HttpsCertificateThumbprint", (object)instance.HttpsCertificateThumbprint ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@RootCertificateThumbprint", (object)instance.RootCertificateThumbprint ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@RemainingConfigUpdatesCount", instance.RemainingConfigUpdatesCount);
        cmd.Parameters.AddWithValue("@InstanceFqdn", (object)instance.InstanceFqdn ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@InstanceHttpsPort", (object)instance.InstanceHttpsPort ?? DBNull.Value);
        await cmd.ExecuteNonQueryAsync();
    }


    /// <summary>
    /// Returns the InstanceFqdn for a component, or null when no row exists. Both SQL and other
    /// exceptions are logged and swallowed, returning null as well. A caller therefore cannot tell
    /// a missing row from a failed query.
    /// </summary>
    public static async Task<string> GetFileStoreInstanceFqdnAsync(string connectionString, string componentId)
    {
        const string query = @"
                SELECT [InstanceFqdn]
                FROM [ServiceInstances]
                WHERE [ComponentId] = @ComponentId";

        try
        {
            await using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();

            await using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.AddWithValue("@ComponentId", componentId);

            // ExecuteScalar yields the first column of the first row, or null when there is no
            // row. A stored NULL comes back as DBNull, and its ToString result is returned rather
            // than null.
            var result = await cmd.ExecuteScalarAsync();
            return result?.ToString();
        }
        catch (SqlException e)
        {
            Log.Warning(e, "An error occurred while retrieving the InstanceFqdn.");
        }
        catch (Exception e)
        {
            Log.Error(e, "An unexpected error occurred.");
        }

        return null;
    }

    /// <summary>
    /// Deletes the row for componentId and returns the ComponentIds that remain, but only if a
    /// database named fsDbName exists on the connected server. If it does not exist, nothing is
    /// deleted, no result set is produced, and the list is empty. Example: with rows A, B and C and
    /// componentId B, the result holds A and C, in no guaranteed order since there is no ORDER BY.
    /// </summary>
    [TestSqlCall("$connStrFsDb", "componentId", "fsDbName")]
    public static async Task<IReadOnlyList<string>> CleanUpFsInstanceFromDbGetPresentInstancesAsync(string connStr, string componentId, string fsDbName)
    {
        const string query =
@"
                BEGIN TRY
                    BEGIN TRAN
                        IF EXISTS (SELECT NULL FROM sys.databases WHERE name = @FsDbName)
                        BEGIN
		                    DELETE FROM [ServiceInstances] WHERE [ComponentId] = @ComponentId
		                    SELECT [ComponentId] FROM [ServiceInstances]
                        END
                    COMMIT TRAN
                END TRY
                BEGIN CATCH
                    ROLLBACK TRAN;
                    THROW;
                END CATCH";

        await using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        await using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@FsDbName", SqlDbType.NVarChar);
        cmd.Parameters["@FsDbName"].Value = fsDbName;

        cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
        cmd.Parameters["@ComponentId"].Value = componentId;

        var componentsIds = new List<string>();
        // The reader sees only the SELECT that runs after the DELETE inside the transaction, so
        // the returned IDs already exclude the removed one.
        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            componentsIds.Add((string)reader["ComponentId"]);
        }

        return componentsIds;
    }

    /// <summary>
    /// COUNT over ComponentId counts rows whose ComponentId is not NULL. COUNT returns an int, so
    /// the unboxing cast matches.
    /// </summary>
    [TestSqlCall("$connStrFsDb")]
    public static async Task<int> CountFsInstancesAsync(string connStrFs)
    {
        const string query = @"SELECT COUNT([ComponentId]) FROM [ServiceInstances];";

        await using var sqlConnection = new SqlConnection(connStrFs);
        await sqlConnection.OpenAsync();

        await using var cmd = new SqlCommand(query, sqlConnection);
        return (int)await cmd.ExecuteScalarAsync();
    }

    /// <summary>
    /// Stores the level under the "LogLevel" key in the logging service's application
    /// configuration, using _loggingServiceAppConfigSchema. The connection is disposed in the
    /// finally block even if opening or the write throws.
    /// </summary>
    [TestSqlCall("$connStrLoggingDb", "DEBUG")]
    public static async Task SetLoggingServiceLogLevelAsync(string connectionString, string level)
    {
        var kvp = new KeyValuePair<string, string>("LogLevel", level);

        var sqlConnection = new SqlConnection(connectionString);
        try
        {
            await sqlConnection.OpenAsync().ConfigureAwait(false);
            await AddOrUpdateApplicationConfigsInternalFlatAsync(sqlConnection, kvp, _loggingServiceAppConfigSchema);
        }
        finally
        {
            sqlConnection?.Dispose();
        }
    }

    /// <summary>
    /// Reads the same "LogLevel" key that SetLoggingServiceLogLevelAsync writes.
    /// </summary>
    [TestSqlCall("$connStrLoggingDb")]
    public static async Task<string> GetLoggingServiceLogLevelAsync(string connectionString)
    {
        return await GetLoggingServiceSettingAsync(connectionString, "LogLevel");
    }

    /// <summary>
    /// Looks up one application-configuration value of the logging service by key, using the same
    /// schema as the setter, and disposes the connection afterwards.
    /// </summary>
    [TestSqlCall("LogLevel", "$connStrLoggingDb")]
    public static async Task<string> GetLoggingServiceSettingAsync(string connectionString, string settingKey)
    {
        var sqlConnection = new SqlConnection(connectionString);
        try
        {
            await sqlConnection.OpenAsync();
            return await GetAppConfigSettingAsync(sqlConnection, settingKey, _loggingServiceAppConfigSchema);
        }
        finally
        {
            sqlConnection?.Dispose();
        }
    }

    /// <summary>
    /// Formats the reader's current row as "name=value " pairs, so the reader must already be
    /// positioned on a row. Example: columns Id=5 and Name=x give "Id=5 Name=x ", with a trailing
    /// space.
    /// </summary>
    public static string ReaderToString(SqlDataReader sqlDataReader)
    {
        var builder = new StringBuilder();
        for (var i = 0; i < sqlDataReader.FieldCount; i++)
        {
            builder.Append($"{sqlDataReader.GetName(i)}={sqlDataReader[i]} ");
        }
        return builder.ToString();
    }

    /// <summary>
    /// Calls the LogsCleanup stored procedure with the number of rows to delete. The command and
    /// its parameter are prepared before the connection opens, which is allowed because nothing
    /// executes until ExecuteNonQueryAsync.
    /// </summary>
    public static async Task TruncateLogsTableAsync(string connectionString, int rowsToDelete)
    {
        await using var sqlConnection = new SqlConnection(connectionString);
        await using var sqlCommand = new SqlCommand("LogsCleanup", sqlConnection)
        {
            CommandType = CommandType.StoredProcedure
        };
        // Adds 300 seconds to the command's current timeout. With the default of 30 seconds this
        // gives 330.
        sqlCommand.CommandTimeout += 300;
        sqlCommand.Parameters.Add("@RowsToDelete", SqlDbType.Int).Value = rowsToDelete;

        await sqlConnection.OpenAsync().ConfigureAwait(false);
        await sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Empties dbo.Logs with TRUNCATE TABLE, removing every row with no limit, unlike the
    /// row-count-limited LogsCleanup path.
    /// </summary>
    public static async Task TruncateWholeLogsTableAsync(string connectionString)
    {
        var query = @"TRUNCATE TABLE dbo.Logs;";

        await using var sqlConnection = new SqlConnection(connectionString);
        await using var sqlCommand = new SqlCommand(query, sqlConnection);

        await sqlConnection.OpenAsync().ConfigureAwait(false);
        await sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Yields the column names from the reader's schema table. Because this is an iterator,
    /// GetSchemaTable runs on first enumeration, not when the method is called. A null reader or a
    /// missing schema gives an empty sequence.
    /// </summary>
    public static IEnumerable<string> GetColumnNames(IDataReader reader)
    {
        var tableSchema = reader?.GetSchemaTable();
        var rows = tableSchema?.Rows;
        if (rows == null)
        {
            yield break;
        }

        foreach (DataRow row in rows)
        {
            yield return (string)row["ColumnName"];
        }
    }

    /// <summary>
    /// Switches on 'show advanced options' and applies it with RECONFIGURE, so sp_configure lists
    /// the advanced options too. The setting change stays in effect on the server after the call.
    /// The result maps each option name to its config_value.
    /// </summary>
    [TestSqlCall("$connStrMainDb")]
    public static async Task<Dictionary<string, int>> QuerySqlServerGlobalPropertiesAsync(string connectionString)
    {
        var query = 
        @"EXEC sp_configure 'show advanced options', 1;
RECONFIGURE;
EXEC sp_configure;";

        await using var sqlConnection = new SqlConnection(connectionString);
        await using var sqlCommand = new SqlCommand(query, sqlConnection);
        await sqlConnection.OpenAsync();
        await using var reader = await sqlCommand.ExecuteReaderAsync();

        var configNameToValue = new Dictionary<string, int>(); 
        while (await reader.ReadAsync())
        {
            // The indexer assignment keeps the last value if a name appears twice, instead of
            // throwing as Add would.
            configNameToValue[reader.GetString("name")] = (int)reader["config_value"];
        }

        return configNameToValue;
    }

    /// <summary>
    /// Maps each SQL Server login to the server roles it belongs to. Only logins in sys.sql_logins
    /// are included, and because of the inner joins a login with no role membership does not
    /// appear.
    /// </summary>
    [TestSqlCall("$connStrMainDb")]
    public static async Task<Dictionary<string, List<string>>> QuerySqlLoginsRolesAsync(string connectionString)
    {
        var query =
        @"SELECT u.name AS username, STRING_AGG(r.name, ',') AS roles
FROM sys.server_role_members r2u
INNER JOIN sys.server_principals r ON r2u.role_principal_id = r.principal_id
INNER JOIN sys.sql_logins u ON r2u.member_principal_id = u.principal_id
GROUP BY u.name";

        await using var sqlConnection = new SqlConnection(connectionString);
        await using var sqlCommand = new SqlCommand(query, sqlConnection);
        await sqlConnection.OpenAsync();
        await using var reader = await sqlCommand.ExecuteReaderAsync();

        var result = new Dictionary<string, List<string>>();
        while (await reader.ReadAsync())
        {
            var username = reader.GetString("username");
            var roleNamesStr = reader.GetString("roles");
            // STRING_AGG joined the role names with commas, and splitting restores them. Example:
            // "sysadmin,dbcreator" becomes ["sysadmin", "dbcreator"].
            var roleNames = roleNamesStr.Split(',');
            result[username] = roleNames.ToList();
        }

        return result;
    }
}
