/*
 * Reads and writes SQL Server data for the main, file store and logging databases, each public
 * method opening its own connection from the given connection string and closing it when done.
 * Certificate lookups come in two layers: the Encrypted methods return the stored bytes and
 * password as they are, and the Content methods call them and decrypt both through a
 * BaseDataProtector. File store instance rows are upserted, looked up, counted and removed in
 * ServiceInstances. Server-level helpers read or apply sp_configure options, the product version
 * and edition, login role memberships and the current login's sysadmin status.
 */
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.DeviceTypeDefinition;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Settings;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.Common
{
    public static partial class SQLHelper
    {
        [TestSqlCall("$connStrDtdDb")]
        public static async Task<(DtdPackageDescriptor PackageDescriptor, byte[] ZipFile)> DownloadLatestDtdZipFromDbAsync(
            string connStr)
        {
            // TOP(1) with ImportAt DESC returns only the most recently imported package.
            const string query = "SELECT TOP(1) ZipFile, ImportAt, Version FROM [DtdPackages] ORDER BY ImportAt DESC";
            using var connection = new SqlConnection(connStr);
            await connection.OpenAsync();
            using var cmd = new SqlCommand(query, connection);
            // Adds 180 seconds to the command's existing timeout (30 by default, giving 210),
            // because a large zip can take a long time to stream.
            cmd.CommandTimeout += 180; // client side command timeout
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // With SequentialAccess, columns must be read in their SELECT order (ZipFile,
            // ImportAt, Version); reading Version before ZipFile would fail once the reader has
            // moved past it.
            var reader = await cmd.ExecuteReaderAsync(CommandBehavior.SequentialAccess);
            if (await reader.ReadAsync())
            {
                var zipContents = (byte[])reader["ZipFile"];
                var packageDescriptor = new DtdPackageDescriptor
                {
                    ImportAt = (DateTimeOffset)reader["ImportAt"],
                    Version = (string)reader["Version"]
                };

                Log.Debug("Downloaded DTD zip ({ZipFileLength} bytes) in {SwElapsedMilliseconds}ms", zipContents.Length, sw.ElapsedMilliseconds);
                return (PackageDescriptor: packageDescriptor, ZipFile: zipContents);
            }

            // An empty table yields the default tuple, with both members null, rather than an
            // exception.
            return default;
        }

        [TestSqlCall("$connStrMainDb", "MS_DEK")]
        public static async Task<string> FetchSecuredDataEncryptionKeyAsync(string connStr, string name)
        {
            // Name is expected to be unique; only the first returned row is read.
            const string query = "SELECT * FROM DataEncryptionKeys WHERE Name = @Name";
            string key = null;
            using var connection = new SqlConnection(connStr);
            await connection.OpenAsync();
            using var cmd = new SqlCommand(query, connection);
            cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
            cmd.Parameters["@Name"].Value = name;
            var reader = await cmd.ExecuteReaderAsync();
            // When no row matches, the key stays null and null is returned.
            if (reader.HasRows)
            {
                await reader.ReadAsync();
                key = reader["Value"].ToString();
            }

            return key;
        }

        public static async Task AddOrUpdateEncryptionKeyAsync(string connectionString, string keyName, string keyValue)
        {
            // The INSERT lists no columns, so it depends on the table having exactly Name and
            // Value, in that order.
            const string query = @"
                        IF EXISTS (SELECT * FROM DataEncryptionKeys WHERE [Name] = @Name) BEGIN
	                        UPDATE DataEncryptionKeys SET Value = @Value WHERE [Name] = @Name;
                        END ELSE BEGIN
                            INSERT INTO DataEncryptionKeys values (@Name, @Value)
                        END
                    ";
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var cmd = new SqlCommand(query, connection);
            cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
            cmd.Parameters["@Name"].Value = keyName;
            cmd.Parameters.Add("@Value", SqlDbType.NVarChar);
            cmd.Parameters["@Value"].Value = keyValue;
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// The TestSqlCall argument is a marker used to invoke this method in a test run.
        /// </summary>
        [TestSqlCall("$connStrMainDb", "", "", "")]
        public static async Task<(byte[] CertificateContent, string CertificatePassword, string Thumbprint)> FetchActiveCertificateEncryptedAsync(
            string connStr,
            bool isFsDb,
            ComponentType? component,
            Certificate.CertificateType certificateType, Certificate.Protocol protocol)
        {
            var query = @"
                SELECT TOP(1) [Content], [Password], [Thumbprint] FROM [ConnectCertificates]
                WHERE
	                [IsActive] = 1 AND
	                [CertificateType] = @type AND [Protocol] = @protocol";

            // The file store database is queried without a component filter, so the component
            // argument matters only when isFsDb is false.
            if (!isFsDb) query += " AND [Component] = @component";
            // If several active rows match, the most recently uploaded one wins.
            query += " ORDER BY [UploadedTimeStamp] DESC";
            using (var connection = new SqlConnection(connStr))
            {
                await connection.OpenAsync();
                using (var cmd = new SqlCommand(query, connection))
                {
                    if (!isFsDb)
                    {
                        cmd.Parameters.Add("@component", SqlDbType.NVarChar);
                        // Enum values are stored as their names, so the component, type and
                        // protocol are all sent as strings such as their ToString() output.
                        cmd.Parameters["@component"].Value = component.ToString();
                    }

                    cmd.Parameters.Add("@type", SqlDbType.NVarChar);
                    cmd.Parameters["@type"].Value = certificateType.ToString();
                    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
                    cmd.Parameters["@protocol"].Value = protocol.ToString();

                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            // Content and Password are returned still encrypted;
                            // FetchActiveCertificateContentAsync decrypts them.
                            var certPassword = (string)reader["Password"];
                            var certContentBytes = (byte[])reader["Content"];
                            var thumbprint = (string)reader["Thumbprint"];

                            return (certContentBytes, certPassword, thumbprint);
                        }
                        else
                        {
                            Log.Warning("No such certificate found: Component={Component}, CertificateType={CertificateType}, Protocol={Protocol}", component, certificateType, protocol);
                            // A miss returns three nulls instead of throwing, so callers must
                            // check for null.
                            return (null, null, null);
                        }
                    }
                }
            }
        }

        [TestSqlCall("$connStrMainDb", ComponentType.ManagementServer)]
        public static async Task<List<CertificateInstallerDto>> GetActiveConnectCertificatesFromDbAsync(
            string connectionString, ComponentType component)
        {
            var result = new List<CertificateInstallerDto>();
            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                // The KeyLengthBits column is probed first so the query also runs against
                // databases whose schema predates that column.
                var keyLengthBitsColumnExists = await ColumnExistsAsync(connection, "ConnectCertificates", "KeyLengthBits", "dbo");
                var query = BuildGetActiveConnectCertificatesQuery(component, keyLengthBitsColumnExists);
                using (var cmd = new SqlCommand(query, connection))
                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    // Each active Http or Ssl certificate row becomes one DTO.
                    while (await reader.ReadAsync())
                    {
                        // Enum.Parse throws if a stored CertificateType or Protocol string is not
                        // a defined enum name. KeyAlgorithm is stored as an int and cast back,
                        // matching UpdateCertificateKeyLengthBitsAsync. Component is taken from
                        // the argument, not from the row.
                        var certificate = new CertificateInstallerDto
                        {
                            Id = (int)reader["Id"],
                            CertificateType = Enum.Parse<CertificateType>((string)reader["CertificateType"]),
                            Thumbprint = reader["Thumbprint"] as string,
                            RootThumbprint = reader["RootCertificateThumbprint"] as string,
                            Component = component,
                            FileName = reader["FileName"] as string,
                            Protocol = Enum.Parse<Protocol>((string)reader["Protocol"]),
                            KeyLengthBits = reader["KeyLengthBits"] as int?,
                            KeyAlgorithm = (CertificateKeyAlgorithm)(int)reader["KeyAlgorithm"],
                        };

                        result.Add(certificate);
                    }
                }
            }

            return result;
        }

        private static string BuildGetActiveConnectCertificatesQuery(ComponentType component, bool keyLengthBitsColumnExists)
        {
            // When the column is missing, the query returns NULL and 0 under the same names, so
            // the reader code can stay the same. In that case KeyLengthBits becomes null and
            // KeyAlgorithm becomes the enum value 0.
            var keyLengthBitsSelect = keyLengthBitsColumnExists
                ? ", [KeyLengthBits], [KeyAlgorithm]"
                : ", null as [KeyLengthBits], 0 as [KeyAlgorithm]";
            // Protocol names are interpolated as SQL literals. For example, with the column
            // present and ManagementServer as the component, the query selects rows where IsActive
            // is 1, Protocol is in ('Http','Ssl') and Component is 'ManagementServer'.
            var query = $@"
                SELECT [Id], [CertificateType], [FileName], [Thumbprint], [Protocol], [RootCertificateThumbprint]{keyLengthBitsSelect} FROM [ConnectCertificates]
                WHERE [IsActive] = 1 AND [Protocol] in ('{Protocol.Http}', '{Protocol.Ssl}')";

            // Only ManagementServer adds a component filter; any other component gets active
            // certificates of every component.
            if (component == ComponentType.ManagementServer)
            {
                query += " AND [Component] = 'ManagementServer'";
            }

            return query;
        }

        [TestSqlCall("$connStrMainDb", "", "", "", "$baseDataProtector")]
        public static async Task<(byte[] CertificateContent, string CertificatePassword)> FetchActiveCertificateContentAsync(
            string connStr, bool isFsDb, ComponentType? component, Certificate.CertificateType certificateType, Certificate.Protocol protocol,
            BaseDataProtector dataProtector)
        {
            // The thumbprint from the encrypted fetch is discarded, since this method returns only
            // content and password.
            var (certContent, certPassword, _) =
                await FetchActiveCertificateEncryptedAsync(connStr, isFsDb, component, certificateType, protocol);

            // The password is decrypted first; if that fails, both values are returned as null.
            if (!dataProtector.TryDecrypt(certPassword, out var decryptedCertPassword))
            {
                Log.Warning("Fail to decrypt certificate password");
                return (null, null);
            }

            // If content decryption fails, only a warning is logged, and the tuple is still
            // returned with the decrypted password.
            if (!dataProtector.TryDecrypt(certContent, out var decryptedCertContentBytes))
            {
                Log.Warning("Fail to decrypt certificate content");
            }

            return (decryptedCertContentBytes, decryptedCertPassword);
        }

        /// <summary>
        /// Works like FetchActiveCertificateEncryptedAsync with isFsDb set to true, but takes the
        /// type and protocol as raw strings and logs nothing on a miss.
        /// </summary>
        [TestSqlCall("$connStrFsDb", "", "", "")]
        public static async Task<(byte[] CertificateContent, string CertificatePassword, string Thumbprint)> FetchActiveFsCertificateEncryptedAsync(
            string connStr, string certificateType, string protocol)
        {
            var query = @"
                SELECT TOP(1) Content, Password, Thumbprint FROM [ConnectCertificates]
                WHERE
	                IsActive = 1 AND
	                CertificateType = @type AND Protocol = @protocol
                ORDER BY UploadedTimeStamp DESC";

            using (var connection = new SqlConnection(connStr))
            {
                await connection.OpenAsync();
                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.Add("@type", SqlDbType.NVarChar);
                    cmd.Parameters["@type"].Value = certificateType;
                    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
                    cmd.Parameters["@protocol"].Value = protocol;

                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            var certPassword = (string)reader["Password"];
                            var certContentBytes = (byte[])reader["Content"];
                            var thumbprint = (string)reader["Thumbprint"];

                            return (certContentBytes, certPassword, thumbprint);
                        }

                        return (null, null, null);
                    }
                }
            }
        }

        [TestSqlCall("$connStrFsDb", "", "", "", "$baseDataProtector")]
        public static async Task<(byte[] CertificateContent, string CertificatePassword)> FetchActiveFsCertificateContentAsync(string connStr,
            string certificateType, string protocol, BaseDataProtector dataProtector)
        {
            // This is the file store counterpart of FetchActiveCertificateContentAsync, with the
            // same two-step decryption and the same failure handling.
            var (certContent, certPassword, _) = await FetchActiveFsCertificateEncryptedAsync(connStr, certificateType, protocol);

            if (!dataProtector.TryDecrypt(certPassword, out var decryptedCertPassword))
            {
                Log.Warning("Fail to decrypt certificate password");
                return (null, null);
            }

            if (!dataProtector.TryDecrypt(certContent, out var decryptedCertContentBytes))
            {
                Log.Warning("Fail to decrypt certificate content");
            }

            return (decryptedCertContentBytes, decryptedCertPassword);
        }

        public static async Task UpsertFsInstanceAsync(string connectionString, Connect.Common.Settings.FileStoreServiceInstanceDto instance)
        {
            // The existence check and the UPDATE or INSERT run in one transaction keyed by
            // ComponentId. On error the CATCH block rolls back and rethrows, so the SqlException
            // reaches the caller.
            var query = @"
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

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@ComponentId", instance.ComponentId);
                    // Null properties are sent as DBNull.Value, because a parameter whose value is
                    // null is not sent by SqlClient at all, and the statement would fail with the
                    // parameter not supplied.
                    cmd.Parameters.AddWithValue("@Host", (object)instance.Host ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@HttpsCertificateThumbprint", (object)instance.HttpsCertificateThumbprint ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@RootCertificateThumbprint", (object)instance.RootCertificateThumbprint ?? DBNull.Value);
                    // ComponentId and RemainingConfigUpdatesCount are passed without null mapping.
                    cmd.Parameters.AddWithValue("@RemainingConfigUpdatesCount", instance.RemainingConfigUpdatesCount);
                    cmd.Parameters.AddWithValue("@InstanceFqdn", (object)instance.InstanceFqdn ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@InstanceHttpsPort", (object)instance.InstanceHttpsPort ?? DBNull.Value);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        public static async Task<string?> GetFileStoreInstanceFqdnAsync(string connectionString, string componentId)
        {
            var query = @"
                SELECT [InstanceFqdn]
                FROM [ServiceInstances]
                WHERE [ComponentId] = @ComponentId";

            try
            {
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                using (var cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@ComponentId", componentId);
                    // ExecuteScalarAsync returns the first column of the first row, or null when
                    // no instance matches. A stored NULL comes back as DBNull, whose ToString() is
                    // an empty string.
                    var result = await cmd.ExecuteScalarAsync();
                    return result?.ToString();
                }
            }
            catch (SqlException sqlEx)
            {
                Log.Warning(sqlEx, "An error occurred while retrieving the InstanceFqdn.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An unexpected error occurred.");
            }

            return null;
        }

        [TestSqlCall("$connStrFsDb", "componentId", "fsDbName")]
        public static async Task<IReadOnlyList<string>> CleanUpFsInstanceFromDbGetPresentInstancesAsync(string connStr, string componentId, string fsDbName)
        {
            // The delete runs only if a database named @FsDbName exists on the server. It then
            // returns the ComponentIds still present, inside the same transaction.
            var query = @"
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

            using var connection = new SqlConnection(connStr);
            await connection.OpenAsync();
            using var cmd = new SqlCommand(query, connection);
            cmd.Parameters.Add("@FsDbName", SqlDbType.NVarChar);
            cmd.Parameters["@FsDbName"].Value = fsDbName;
            cmd.Parameters.Add("@ComponentId", SqlDbType.NVarChar);
            cmd.Parameters["@ComponentId"].Value = componentId;
            var componentsIds = new List<string>();
            // If the database does not exist, no SELECT runs and the list stays empty. An empty
            // list is also what comes back when the deleted instance was the last one.
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    componentsIds.Add((string)reader["ComponentId"]);
                }
            }

            return componentsIds;
        }

        [TestSqlCall("$connStrFsDb")]
        public static async Task<int> CountFsInstancesAsync(string connStrFs)
        {
            // COUNT skips NULL ComponentIds, and SQL Server returns it as an int, so the cast
            // holds. An empty table gives 0.
            const string query = "SELECT COUNT([ComponentId]) FROM [ServiceInstances];";
            using var connection = new SqlConnection(connStrFs);
            await connection.OpenAsync();
            using var cmd = new SqlCommand(query, connection);
            return (int)await cmd.ExecuteScalarAsync();
        }

        #region Logging Servcie Related
        [TestSqlCall("$connStrLoggingDb", "DEBUG")]
        public static async Task SetLoggingServiceLogLevelAsync(string connectionString, string level)
        {
            // The level is stored under the key LogLevel, the same key
            // GetLoggingServiceLogLevelAsync reads back.
            var kvp = new KeyValuePair<string, string>("LogLevel", level);
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync().ConfigureAwait(false);

            await AddOrUpdateApplicationConfigsInternalFlatAsync(connection, kvp, _loggingServiceAppConfigSchema);
        }

        [TestSqlCall("$connStrLoggingDb")]
        public static async Task<string> GetLoggingServiceLogLevelAsync(string connectionString)
        {
            // This is a shortcut for GetLoggingServiceSettingAsync with the LogLevel key.
            return await GetLoggingServiceSettingAsync(connectionString, "LogLevel");
        }

        [TestSqlCall("LogLevel", "$connStrLoggingDb")]
        public static async Task<string> GetLoggingServiceSettingAsync(string connectionString, string settingKey)
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();

            // The read uses the logging service schema, the same one
            // SetLoggingServiceLogLevelAsync writes with.
            return await GetAppConfigSettingAsync(connection, settingKey, _loggingServiceAppConfigSchema);
        }
        #endregion

        /// <summary>
        /// Formats the reader's current row as space-separated name=value pairs, with a trailing
        /// space. For example, a row with Id 5 and Name a gives "Id=5 Name=a ". The reader must
        /// already be positioned on a row.
        /// </summary>
        public static string ReaderToString(SqlDataReader sqlDataReader)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < sqlDataReader.FieldCount; i++)
            {
                sb.Append($"{sqlDataReader.GetName(i)}={sqlDataReader[i]} ");
            }

            return sb.ToString();
        }

        public static async Task TruncateLogsTableAsync(string connectionString, int rowsToDelete)
        {
            using (var sqlServerConnection = new SqlConnection(connectionString))
            {
                // Deletion is delegated to the LogsCleanup stored procedure, which receives the
                // row count as @RowsToDelete.
                using (var sqlCommand = new SqlCommand("LogsCleanup", sqlServerConnection))
                {
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    // Adds 300 seconds to the existing timeout (330 with the default of 30), since
                    // a large delete can run long.
                    sqlCommand.CommandTimeout += 300;
                    sqlCommand.Parameters.Add("@RowsToDelete", SqlDbType.Int).Value = rowsToDelete;
                    await sqlServerConnection.OpenAsync().ConfigureAwait(false);
                    await sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }
        }

        public static async Task TruncateWholeLogsTableAsync(string connectionString)
        {
            // TRUNCATE removes every row of dbo.Logs at once, unlike the bounded LogsCleanup call
            // above.
            const string query = "TRUNCATE TABLE dbo.Logs;";

            using (var sqlServerConnection = new SqlConnection(connectionString))
            {
                using (var sqlCommand = new SqlCommand(query, sqlServerConnection))
                {
                    await sqlServerConnection.OpenAsync().ConfigureAwait(false);
                    await sqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Whether the MS database's ConnectCertificates table has the KeyLengthBits column yet.
        /// </summary>
        public static async Task<bool> KeyLengthColumnExistsAsync(string connectionString)
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            // The check is limited to the dbo schema.
            return await ColumnExistsAsync(connection, "ConnectCertificates", "KeyLengthBits", "dbo");
        }

        /// <summary>
        /// Stores the key length and key algorithm of one ConnectCertificates row.
        /// </summary>
        public static async Task UpdateCertificateKeyLengthBitsAsync(string connectionString, int certificateId, int keyLengthBits, CertificateKeyAlgorithm keyAlgorithm)
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            // An Id with no matching row updates nothing, and no error is raised.
            using var cmd = new SqlCommand("UPDATE [ConnectCertificates] SET [KeyLengthBits] = @keyLengthBits, [KeyAlgorithm] = @keyAlgorithm WHERE [Id] = @id", connection);
            cmd.Parameters.AddWithValue("@keyLengthBits", keyLengthBits);
            // The enum is stored as its int value, which GetActiveConnectCertificatesFromDbAsync
            // casts back.
            cmd.Parameters.AddWithValue("@keyAlgorithm", (int)keyAlgorithm);
            cmd.Parameters.AddWithValue("@id", certificateId);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Runs on the caller's already open connection, so it can share that connection with the
        /// query that follows. Names are matched exactly through INFORMATION_SCHEMA.COLUMNS.
        /// </summary>
        private static async Task<bool> ColumnExistsAsync(SqlConnection connection, string table, string column, string schema)
        {
            const string query = @"SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS
                WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @table AND COLUMN_NAME = @column";
            using var cmd = new SqlCommand(query, connection);
            cmd.Parameters.AddWithValue("@schema", schema);
            cmd.Parameters.AddWithValue("@table", table);
            cmd.Parameters.AddWithValue("@column", column);
            // Convert.ToInt32 unboxes the scalar count; any match greater than zero means the
            // column exists.
            return Convert.ToInt32(await cmd.ExecuteScalarAsync()) > 0;
        }

        /// <returns>The data column names from a data reader.</returns>
        public static IEnumerable<string> GetColumnNames(IDataReader reader)
        {
            // This is an iterator, so the schema is read only when enumeration starts. A null
            // reader or a null schema table yields an empty sequence.
            var schemaTableRows = reader?.GetSchemaTable()?.Rows;
            if (schemaTableRows == null)
            {
                yield break;
            }

            foreach (DataRow row in schemaTableRows)
            {
                // Each schema table row describes one result column, in result order.
                yield return (string)row["ColumnName"];
            }
        }

        [TestSqlCall("$connStrMainDb")]
        public static async Task<Dictionary<string, int>> QuerySqlServerGlobalPropertiesAsync(string connectionString)
        {
            // Enabling show advanced options changes the server setting and makes sp_configure
            // list the advanced options too.
            var query = @"EXEC sp_configure 'show advanced options', 1;
RECONFIGURE;
EXEC sp_configure;";
            await using var connection = new SqlConnection(connectionString);
            await using var cmd = new SqlCommand(query, connection);
            await connection.OpenAsync();
            await using var reader = await cmd.ExecuteReaderAsync();
            var result = new Dictionary<string, int>();
            while (await reader.ReadAsync())
            {
                // Rows are keyed by option name; if a name repeats, the later value overwrites the
                // earlier one.
                result[reader.GetString("name")] = (int)reader["config_value"];
            }
            return result;
        }

        /// <summary>
        /// Applies server options read by QuerySqlServerGlobalPropertiesAsync (e.g. on restore from a
        /// backup); an option the server refuses is logged and skipped. Null does nothing.
        /// </summary>
        public static async Task SetSqlServerGlobalPropertiesAsync(string connectionString, Dictionary<string, int>? properties)
        {
            if (properties == null)
            {
                return;
            }

            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            // Advanced options are enabled first, so that advanced entries in the dictionary can
            // be set.
            await using (var cmd = new SqlCommand("EXEC sp_configure 'show advanced options', 1; RECONFIGURE;", connection))
            {
                await cmd.ExecuteNonQueryAsync();
            }

            foreach (var (name, value) in properties)
            {
                // Each option is tried on its own, so one refused option does not stop the rest.
                // All of them reuse the one open connection.
                try
                {
                    // WITH OVERRIDE makes RECONFIGURE accept values it would otherwise reject as
                    // out of the recommended range.
                    await using var cmd = new SqlCommand("EXEC sp_configure @configname = @name, @configvalue = @value; RECONFIGURE WITH OVERRIDE;", connection);
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@value", value);
                    await cmd.ExecuteNonQueryAsync();
                }
                catch (SqlException e)
                {
                    Log.Warning("Failed to set SQL Server option {Name} to {Value}: {Message}", name, value, e.Message);
                }
            }
        }

        /// <summary>
        /// The server's product version (e.g. 16.0.1000.6) and edition; null when the server returns no row.
        /// </summary>
        public static async Task<(string sqlVersion, string sqlEdition)?> QuerySqlServerInfoAsync(string connectionString)
        {
            // SERVERPROPERTY returns sql_variant, so both values are cast to nvarchar and can then
            // be read with GetString.
            const string query = "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)), CAST(SERVERPROPERTY('Edition') AS nvarchar(128))";
            await using var connection = new SqlConnection(connectionString);
            await using var cmd = new SqlCommand(query, connection);
            await connection.OpenAsync();
            await using var reader = await cmd.ExecuteReaderAsync();
            if (!await reader.ReadAsync())
            {
                return null;
            }
            return (reader.GetString(0), reader.GetString(1));
        }

        /// <summary>
        /// Each SQL or Windows login with the server roles it is a member of.
        /// </summary>
        public static async Task<Dictionary<string, List<string>>> QuerySqlLoginsRolesAsync(string connectionString)
        {
            // Types S, U and G are SQL logins, Windows logins and Windows groups. Inner joins drop
            // principals that belong to no server role.
            const string query = @"SELECT l.name, r.name FROM sys.server_principals l
JOIN sys.server_role_members m ON m.member_principal_id = l.principal_id
JOIN sys.server_principals r ON r.principal_id = m.role_principal_id
WHERE l.type IN ('S', 'U', 'G')";
            await using var connection = new SqlConnection(connectionString);
            await using var cmd = new SqlCommand(query, connection);
            await connection.OpenAsync();
            await using var reader = await cmd.ExecuteReaderAsync();
            var result = new Dictionary<string, List<string>>();
            while (await reader.ReadAsync())
            {
                var login = reader.GetString(0);
                // Rows arrive one per login and role pair and are grouped per login. For example,
                // the rows (a, sysadmin) and (a, dbcreator) give a mapped to [sysadmin,
                // dbcreator].
                if (!result.TryGetValue(login, out var roles))
                {
                    result[login] = roles = new List<string>();
                }
                roles.Add(reader.GetString(1));
            }
            return result;
        }

        /// <summary>
        /// Whether the Windows login of this connection is sysadmin, its login name, and the Windows
        /// groups its token carries (through which a role may have been meant to come).
        /// </summary>
        public static async Task<(bool hasSysAdminRole, string userInfoName, List<string> nested)> DoesCurrentWindowsUserHasSysAdminRoleAsync(string connectionString)
        {
            // The batch returns two result sets: the sysadmin flag with the login name, then the
            // Windows groups in the session's login token.
            const string query = @"SELECT IS_SRVROLEMEMBER('sysadmin'), SUSER_SNAME();
SELECT name FROM sys.login_token WHERE type = 'WINDOWS GROUP';";
            await using var connection = new SqlConnection(connectionString);
            await using var cmd = new SqlCommand(query, connection);
            await connection.OpenAsync();
            await using var reader = await cmd.ExecuteReaderAsync();
            await reader.ReadAsync();
            // IS_SRVROLEMEMBER returns 1, 0 or NULL; anything other than 1 counts as not sysadmin.
            var hasSysAdminRole = !reader.IsDBNull(0) && reader.GetInt32(0) == 1;
            var userName = reader.IsDBNull(1) ? null : reader.GetString(1);
            var groups = new List<string>();
            // Moves the reader from the first result set to the groups result set.
            await reader.NextResultAsync();
            while (await reader.ReadAsync())
            {
                groups.Add(reader.GetString(0));
            }
            return (hasSysAdminRole, userName, groups);
        }
    }
}
