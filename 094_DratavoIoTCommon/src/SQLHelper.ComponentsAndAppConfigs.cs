/*
 * Stores and reads SQL Server data for cluster component rows, application config key/value
 * tables, feature toggles, binary DTD and installer packages, and data encryption keys. Most
 * public methods open their own SqlConnection from a connection string, run parameterized commands
 * and dispose everything when they return. The app-config upsert path opens one connection and
 * passes it to per-key helpers in turn. Keys containing a separator are written into a parent
 * row's JSON with JSON_MODIFY; plain keys are first merged with the stored JSON value, then
 * written by an IF EXISTS update-or-insert. Public wrappers differ on failure: some log a
 * SqlException and rethrow it, while others log it and return an empty result or nothing.
 */
using Serilog;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.DeviceTypeDefinition;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Json;
using System.Data;
using System.Diagnostics;
using Microsoft.Data.SqlClient;

namespace Dratavo.IoT.Common
{
    public static partial class SQLHelper
    {
        /// <summary>
        /// Upserts one ClusterManagementServers row keyed by ComponentId. An existing row only gets
        /// a new ProductVersion and NetworkHost, so its port is left as is. A new row gets mode 0,
        /// the server's current time as LastActivityTime, weight 0, not disabled, no reasons and no
        /// maintenance time. A SqlException is logged with the component id and rethrown.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrMainDb", "id", "host", 1234, "ver" })]
        public static async Task UpdateInstanceClusterComponentAsync(
            string connStr, string componentId, string host, int port, string productVersion)
        {
            // The existence check and the chosen write are sent as one batch, so each call is a
            // single round trip.
            var query = @"
                IF EXISTS(SELECT TOP(1) * FROM ClusterManagementServers WHERE ComponentId = @componentId) 
                BEGIN
	                UPDATE ClusterManagementServers 
	                SET ProductVersion = @productVersion, NetworkHost = @host
                    WHERE ComponentId = @componentId
                END 
                ELSE 
                BEGIN
	                INSERT INTO ClusterManagementServers (ComponentId, ComponentMode, NetworkHost, NetworkPort, LastActivityTime, Weight, 
                                                          Disabled, DisabledReasons, ProductVersion, MaintenanceFinishTime) 
                    VALUES (@componentId, @mode, @host, @port, GETDATE(), 0, 0, 0, @productVersion, NULL);
                END";
            try
            {
                using var sqlConnection = new SqlConnection(connStr);
                await sqlConnection.OpenAsync();
                using var cmd = new SqlCommand(query, sqlConnection);
                cmd.Parameters.Add("@productVersion", SqlDbType.NVarChar);
                cmd.Parameters["@productVersion"].Value = productVersion;
                cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
                cmd.Parameters["@componentId"].Value = componentId;
                cmd.Parameters.Add("@host", SqlDbType.NVarChar);
                cmd.Parameters["@host"].Value = host;
                cmd.Parameters.Add("@port", SqlDbType.Int);
                cmd.Parameters["@port"].Value = port;
                cmd.Parameters.Add("@mode", SqlDbType.Int);
                // Mode is always 0 and is only read by the INSERT branch.
                cmd.Parameters["@mode"].Value = 0;
                await cmd.ExecuteNonQueryAsync();
            }
            catch (SqlException e)
            {
                Log.Error(e, "Fail to update db entry for component {ComponentId}", componentId);
                throw;
            }
        }

        /// <summary>
        /// Turns a SqlException into an empty string so callers get a value instead of an
        /// exception. Any other exception still propagates. When no row matches, the internal query
        /// returns no result set, so the value passed back is null rather than empty.
        /// </summary>
        public static async Task<string> GetHostNameForComponentAsync(string connStr, string componentId)
        {
            try
            {
                return await GetHostNameForComponentInternalAsync(connStr, componentId);
            }
            catch (SqlException e)
            {
                Log.Warning(e, "Fail to get hostname for component {ComponentId}", componentId);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the NetworkHost of the first row matching the component id. ExecuteScalarAsync
        /// takes the first column of the first row, so any further rows with the same id are
        /// ignored.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrMainDb", "id" })]
        private static async Task<string> GetHostNameForComponentInternalAsync(string connStr, string componentId)
        {
            var query = @"
                IF EXISTS(SELECT TOP(1) * FROM ClusterManagementServers WHERE ComponentId = @componentId) BEGIN
	                SELECT NetworkHost FROM ClusterManagementServers
                    WHERE ComponentId = @componentId
                END";

            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();

            using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
            cmd.Parameters["@componentId"].Value = componentId;
            var entry = await cmd.ExecuteScalarAsync();
            return (string)entry;
        }

        /// <summary>
        /// Sets Disabled = 1 on every row whose ComponentId differs from the given one, leaving the
        /// caller's own row untouched. New reasons are OR-ed into the stored bitmask, so earlier
        /// reasons are kept: stored 2 with reasons 4 gives 6. The enum is sent as a BigInt. A
        /// SqlException is logged and rethrown.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrMainDb", "", ComponentClustersDisabledReason.AllOk })]
        public static async Task DisableAllFailoverInstances(string connStr,
            string componentId, ComponentClustersDisabledReason reasons)
        {
            var query = @"
                UPDATE ClusterManagementServers
                SET Disabled = 1, DisabledReasons = DisabledReasons | @Reasons
                 WHERE ComponentId <> @componentId";

            try
            {
                using var sqlConnection = new SqlConnection(connStr);
                await sqlConnection.OpenAsync();
                using var cmd = new SqlCommand(query, sqlConnection);
                cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
                cmd.Parameters["@componentId"].Value = componentId;
                cmd.Parameters.Add("@Reasons", SqlDbType.BigInt);
                cmd.Parameters["@Reasons"].Value = (long)reasons;
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqlException e)
            {
                Log.Error(e, "Fail to disable failover instances");
                throw;
            }
        }

        /// <summary>
        /// Upserts into the default app-config table. A SqlException is logged as a warning and not
        /// rethrown, so the caller cannot tell that the write failed. Other exceptions propagate.
        /// </summary>
        public static async Task AddOrUpdateApplicationConfigsAsync(string connStr, Dictionary<string, string> configs)
        {
            try
            {
                await AddOrUpdateApplicationConfigsInternalAsync(connStr, configs,  _defaultAppConfigSchema);
            }
            catch (SqlException e)
            {
                Log.Warning(e, "Fail to insert/update ApplicationConfigs");
            }
        }

        /// <summary>
        /// Opens one connection and handles the keys one after another. A key containing the
        /// separator is sent to the nested JSON update; any other key is merged with its stored
        /// JSON value and then upserted flat. Nested failures are caught and logged inside the
        /// helper, so the loop goes on. A SqlException from the flat upsert has no catch here, so
        /// it ends the loop and the remaining keys are not written.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrMainDb", "$configDict" })]
        private static async Task AddOrUpdateApplicationConfigsInternalAsync(string connStr, 
            Dictionary<string, string> configs, ApplicationConfigTableSchema schema, char keyPathSeparator = '.')
        {
            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();
            
            Log.Debug("Upserting {SqlConnectionDatabase} following application configs {Join}", sqlConnection.Database, string.Join(',', configs.Keys));
            
            foreach (KeyValuePair<string, string> kvp in configs)
            {
                if (kvp.Key.Contains(keyPathSeparator))
                {
                    await AddOrUpdateApplicationConfigsNestedAsync(sqlConnection, kvp, keyPathSeparator, schema);
                }
                else
                {
                    KeyValuePair<string, string> configInDb = await MergeJsonAppSettingsWithDbValue(sqlConnection, kvp, schema);
                    await AddOrUpdateApplicationConfigsInternalFlatAsync(sqlConnection, configInDb, schema);
                }
            }
        }

        /// <summary>
        /// Splits a path key such as "Logging.Level.Default" into the row key "Logging" and the
        /// JSON path "$.Level.Default". Keys with an empty segment, such as "a..b" or "a.", are
        /// logged and skipped.
        /// </summary>
        private static async Task AddOrUpdateApplicationConfigsNestedAsync(SqlConnection sqlConnection, KeyValuePair<string, string> kvp, char keyPathSeparator, ApplicationConfigTableSchema schema )
        {
            var keyPaths = kvp.Key.Split(keyPathSeparator);

            // The separator check in the caller already gives at least two segments, so this test
            // mainly rejects empty segments.
            if (keyPaths.Length < 2 || keyPaths.Contains(string.Empty))
            {
                Log.Error("Invalid config override, key path = {KvpKey}", kvp.Key);
                return;
            }

            var baseKey = keyPaths[0];
            // The JSON path is always joined with '.', whatever separator the key used.
            var jsonPath = "$." + string.Join('.', keyPaths.Skip(1));

            object value;
            SqlDbType valueType;
            // Types are tried in order int, bool, double, then string, so JSON_MODIFY writes a
            // JSON number or boolean rather than a quoted string. For example, "42" is sent as
            // Int, "true" as Bit, "1.5" as Float and "abc" as NVarChar. Because int is tried
            // first, "1" stays an integer.
            if (int.TryParse(kvp.Value, out var intValue))
            {
                value = intValue;
                valueType = SqlDbType.Int;
            }
            else if (bool.TryParse(kvp.Value, out var boolValue))
            {
                value = boolValue;
                valueType = SqlDbType.Bit;
            }
            else if (double.TryParse(kvp.Value, out var doubleValue))
            {
                value = doubleValue;
                valueType = SqlDbType.Float;
            }
            else
            {
                value = kvp.Value;
                valueType = SqlDbType.NVarChar;
            }

            try
            {
                // Table and column names come from the schema and are interpolated in brackets;
                // only the values go in as parameters. The statement only updates an existing
                // parent row, so if no row has the base key it changes nothing.
                var query = $@"
                UPDATE [{schema.Table}] 
                SET [{schema.ValueColumn}] = JSON_MODIFY([{schema.ValueColumn}], @jsonPath, @value) 
                WHERE [{schema.KeyColumn}] = @parentKey";

                using var cmd = new SqlCommand(query, sqlConnection);
                cmd.Parameters.Add("@parentKey", SqlDbType.NVarChar).Value = baseKey;
                cmd.Parameters.Add("@jsonPath", SqlDbType.NVarChar).Value = jsonPath;
                cmd.Parameters.Add("@value", valueType).Value = value;
                await cmd.ExecuteNonQueryAsync();
            }
            catch (SqlException e)
            {
                // The error is logged and not rethrown, so one bad path does not stop the caller's
                // loop.
                Log.Error(e, "Fail to insert/update nested json ApplicationConfigs; key path = {KvpKey}", kvp.Key);
            }
        }

        /// <summary>
        /// Update-or-insert of one plain key. The INSERT has no column list, so the table must have
        /// exactly two columns, key first and then value.
        /// </summary>
        private static async Task AddOrUpdateApplicationConfigsInternalFlatAsync(SqlConnection sqlConnection, KeyValuePair<string, string> kvp, ApplicationConfigTableSchema schema)
        {
            var query = $@"
                IF EXISTS(SELECT TOP(1) * FROM [{schema.Table}] WHERE [{schema.KeyColumn}] = @key) BEGIN
	                UPDATE [{schema.Table}] SET [{schema.ValueColumn}] = @value WHERE [{schema.KeyColumn}] = @key
                END ELSE BEGIN
                    INSERT INTO [{schema.Table}] VALUES (@key, @value)
                END";

            using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@key", SqlDbType.NVarChar);
            cmd.Parameters["@key"].Value = kvp.Key;
            cmd.Parameters.Add("@value", SqlDbType.NVarChar);
            cmd.Parameters["@value"].Value = kvp.Value;
            await cmd.ExecuteNonQueryAsync();

        }

        /// <summary>
        /// Returns the incoming pair unchanged unless both the incoming value and the stored value
        /// are JSON. In that case the two are combined by JsonConfig.MergeJson, and the merged
        /// string becomes the value to write. Any exception from the merge is logged at debug level
        /// and falls back to the incoming value.
        /// </summary>
        private static async Task<KeyValuePair<string, string>> MergeJsonAppSettingsWithDbValue(SqlConnection sqlConnection, KeyValuePair<string, string> kvp, ApplicationConfigTableSchema schema)
        {
            if (!JsonConfig.IsJson(kvp.Value))
                return kvp;

            var configInDb = await GetAppConfigSettingAsync(sqlConnection, kvp.Key, schema);
            if (string.IsNullOrEmpty(configInDb) || !JsonConfig.IsJson(configInDb))
            {
                Log.Debug("Aborting json config merge. Setting ({KvpKey}) not found in DB app settings or is not JSON", kvp.Key);
                return kvp;
            }
            
            var jsonConfig = JsonConfig.Create();
            try
            {
                var mergedjson = jsonConfig.MergeJson(kvp.Value, configInDb, new HashSet<string>(),null);
                return new KeyValuePair<string, string>(kvp.Key, mergedjson);
            }
            catch (Exception e)
            {
                Log.Debug(e, "Aborting json config merge. Failed to merge the 2 json values");
                return kvp;
            }
        }
        /// <summary>
        /// Returns null when the key has no row, when the stored value is DB NULL, or when any
        /// exception is thrown. Exceptions are logged at debug level as a missing key, so callers
        /// cannot tell a failure from an absent setting.
        /// </summary>
        private static async Task<string?> GetAppConfigSettingAsync(SqlConnection sqlConnection, string settingKey, ApplicationConfigTableSchema schema)
        {
            var query = $@"SELECT TOP(1) [{schema.ValueColumn}] FROM [{schema.Table}] WHERE [{schema.KeyColumn}] = @key";
            try
            {
                using var cmd = new SqlCommand(query, sqlConnection);
                cmd.Parameters.Add("@key", SqlDbType.NVarChar);
                cmd.Parameters["@key"].Value = settingKey;
                var entry = await cmd.ExecuteScalarAsync();
                return entry is null || entry is DBNull ? null : entry.ToString();
            }
            catch (Exception e)
            {
                Log.Debug(e, "Key ({SettingKey}) not found in app configs DB table", settingKey);
                return null;
            }
        }


        /// <summary>
        /// Same upsert path as the default config method but uses the logging-service table schema.
        /// A SqlException is logged as a warning and swallowed.
        /// </summary>
        public static async Task AddOrUpdateLoggingServiceSettingsAsync(string connStr, Dictionary<string, string> configs)
        {
            try
            {
                await AddOrUpdateApplicationConfigsInternalAsync(connStr, configs, _loggingServiceAppConfigSchema);
            }
            catch (SqlException e)
            {
                Log.Warning(e, "Fail to insert/update ApplicationConfigs");
            }
        }

        /// <summary>
        /// A SqlException is logged and swallowed; other exceptions propagate.
        /// </summary>
        public static async Task AddOrUpdateMsFeatureToggleAsync(string connStr, string toggleName, bool isEnabled)
        {
            try
            {
                await AddOrUpdateMsFeatureToggleInternalAsync(connStr, toggleName, isEnabled);
            }
            catch (SqlException e)
            {
                Log.Warning(e, "Fail to insert/update ApplicationConfigs");
            }
        }

        /// <summary>
        /// Update-or-insert of one FeatureToggles row by name. The INSERT has no column list, so
        /// the table must have exactly the name column followed by the enabled column.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrMainDb", "VisualizationEdit",  true })]
        public static async Task AddOrUpdateMsFeatureToggleInternalAsync(string connStr, string toggleName, bool isEnabled)
        {
            var query = @"
                IF EXISTS(SELECT TOP(1) * FROM [FeatureToggles] WHERE [ToggleName] = @toggleName) BEGIN
	                UPDATE [FeatureToggles] SET [IsEnabled] = @isEnabled WHERE [ToggleName] = @toggleName
                END ELSE BEGIN
                    INSERT INTO [FeatureToggles] VALUES (@toggleName, @isEnabled)
                END";

            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();

            using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@toggleName", SqlDbType.NVarChar);
            cmd.Parameters["@toggleName"].Value = toggleName;
            cmd.Parameters.Add("@isEnabled", SqlDbType.Bit);
            cmd.Parameters["@isEnabled"].Value = isEnabled;
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Errors while opening the connection propagate, but errors during the lookup are
        /// swallowed by the helper and show up as null.
        /// </summary>
        public static async Task<string?> GetApplicationConfigFromDbAsync(string connectionString, string key)
        {
            {
                using var sqlConnection = new SqlConnection(connectionString);
                await sqlConnection.OpenAsync();
                return await GetAppConfigSettingAsync(sqlConnection, key, _defaultAppConfigSchema);
            }
        }

        /// <summary>
        /// On a SqlException the warning is logged and an empty dictionary is returned, so callers
        /// see the same result as when no keys were found.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetApplicationConfigsFromDbAsync(string connStr, IReadOnlyList<string?> configKeys)
        {
            try
            {
                return await GetApplicationConfigsFromDbInternalAsync(connStr, configKeys, _defaultAppConfigSchema);
            }
            catch (SqlException e)
            {
                Log.Warning(e, "Fail to load configs");
            }

            return new Dictionary<string, string>();
        }


        /// <summary>
        /// Runs one query per key over one shared connection. Null keys are skipped, and keys
        /// without a row are left out of the result. A stored NULL becomes an empty string through
        /// ToString. A key listed twice that has a row makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrMainDb", "$configStrList"})]
        private static async Task<Dictionary<string, string>> GetApplicationConfigsFromDbInternalAsync(string connStr, 
            IReadOnlyList<string?> configKeys, ApplicationConfigTableSchema schema)
        {
            var query = $"SELECT TOP(1) [{schema.ValueColumn}] FROM [{schema.Table}] WHERE [{schema.KeyColumn}] = @key";

            var result = new Dictionary<string, string>();

            var nonEmptyKeys = configKeys.Where(x => x != null);

            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();
            foreach (var key in nonEmptyKeys)
            {
                using var cmd = new SqlCommand(query, sqlConnection);
                cmd.Parameters.Add("@key", SqlDbType.NVarChar);
                cmd.Parameters["@key"].Value = key!;
                // The reader is disposed at the end of each pass, before the next command runs on
                // the same connection. This matters because a connection allows only one open
                // reader unless multiple active result sets are enabled.
                using var reader = await cmd.ExecuteReaderAsync();
                if (reader.HasRows)
                {
                    await reader.ReadAsync();
                    result.Add(key!, reader[schema.ValueColumn].ToString()!);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the DTD package by truncating the table and then inserting one row. The two
        /// commands are not in a transaction, so a failed insert leaves the table empty.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrDtdDb", new byte[]{}, "$dateTimeOffset", "1.0" })]
        public static async Task ReplaceLatestDtdZipInDbAsync(string connStr, byte[] zipBinary, DateTimeOffset importAt, string version)
        {
            const string truncateQuery = @"TRUNCATE TABLE [DtdPackages]";

            const string insertQuery = @"INSERT INTO [DtdPackages] (ZipFile, ImportAt, Version) VALUES (@zipBinary, @importAt, @version)";
            
            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();

            using var truncateCmd = new SqlCommand(truncateQuery, sqlConnection);
            // With the default command timeout of 30 seconds, the truncate gets 90 seconds and the
            // insert later gets 270 seconds.
            truncateCmd.CommandTimeout += 60;
            var sw = Stopwatch.StartNew();
            await truncateCmd.ExecuteNonQueryAsync();
            Log.Debug("Truncated DTD table in in {SwElapsedMilliseconds}ms", sw.ElapsedMilliseconds);
            
            using var insertCmd = new SqlCommand(insertQuery, sqlConnection);
            insertCmd.Parameters.Add("@zipBinary", SqlDbType.VarBinary);
            insertCmd.Parameters["@zipBinary"].Value = zipBinary;
            insertCmd.Parameters.Add("@importAt", SqlDbType.DateTimeOffset);
            insertCmd.Parameters["@importAt"].Value = importAt;
            insertCmd.Parameters.Add("@version", SqlDbType.NVarChar);
            insertCmd.Parameters["@version"].Value = version;
            insertCmd.CommandTimeout += 240;
            sw = Stopwatch.StartNew();
            await insertCmd.ExecuteNonQueryAsync();
            Log.Debug("Uploaded DTD zip ({ZipBinaryLength} bytes) in {SwElapsedMilliseconds}ms", zipBinary.Length, sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Returns the Version of the first row in InstallerPackages. It returns null when the
        /// table is empty or the value is NULL. The command timeout is set to
        /// ConnectTimeoutSeconds.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrDtdDb" })]
        public static async Task<string?> GetPortableInstallerPackageVersionAsync(string connStr)
        {
            Log.Debug("Getting existing portable installer package version");
            const string selectQuery = "SELECT TOP (1) [Version] FROM [InstallerPackages]";
            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();

            using var command = new SqlCommand(selectQuery, sqlConnection);
            {
                command.CommandTimeout = ConnectTimeoutSeconds;
                var entry = await command.ExecuteScalarAsync();
                return entry is DBNull or null ? null : entry.ToString();
            }
        }


        /// <summary>
        /// Truncates InstallerPackages, allowing 90 seconds, and then inserts the file with its
        /// SHA-256 hash from HashHelper and a NULL token. The insert is allowed 600 seconds. The
        /// two steps are not in a transaction.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrDtdDb", new byte[] {  }, "$dateTimeOffset", "1.0"})]
        public static async Task ReplaceInstallerFileInDbAsync(string connStr, byte[] file, DateTimeOffset importAt, string version)
        {
            const string insertQuery = @"INSERT INTO [InstallerPackages] ([File], [ImportAt], [Version], [Sha256Hash], [Token])
VALUES (@file, @importAt, @version, @sha256Hash, @token);";
            
            using var sqlConnection = new SqlConnection(connStr);

            await sqlConnection.OpenAsync();

            const string truncQuery = @"TRUNCATE TABLE [InstallerPackages]";

            using SqlCommand truncateCmd = new SqlCommand(truncQuery, sqlConnection);
            truncateCmd.CommandTimeout = 90;
            var sw = Stopwatch.StartNew();
            {
                await truncateCmd.ExecuteNonQueryAsync();
            }
            Log.Debug("Truncated Installer table in {SwElapsedMilliseconds}ms", sw.ElapsedMilliseconds);
            using SqlCommand insertCmd = new SqlCommand(insertQuery, sqlConnection);

            {
                insertCmd.Parameters.Add("@file", SqlDbType.VarBinary);
                insertCmd.Parameters["@file"].Value = file;
                insertCmd.Parameters.Add("@importAt", SqlDbType.DateTimeOffset);
                insertCmd.Parameters["@importAt"].Value = importAt;
                insertCmd.Parameters.Add("@version", SqlDbType.NVarChar);
                insertCmd.Parameters["@version"].Value = version;
                insertCmd.Parameters.Add("@sha256Hash", SqlDbType.NVarChar);
                insertCmd.Parameters["@sha256Hash"].Value = HashHelper.ComputeSha256Hash(file);
                insertCmd.Parameters.Add("@token", SqlDbType.NVarChar);
                insertCmd.Parameters["@token"].Value = DBNull.Value;
                insertCmd.CommandTimeout = 600;
                // The stopwatch is restarted so the logged time covers only the insert, not the
                // truncate as well.
                sw.Restart();
                await insertCmd.ExecuteNonQueryAsync();
                Log.Debug("Uploaded Installer file ({FileLength} bytes) in {SwElapsedMilliseconds}ms", file.Length, sw.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Reads the newest DtdPackages row by ImportAt and returns its descriptor and zip bytes,
        /// or (null, null) when the table is empty. With the default command timeout of 30 seconds,
        /// the query gets 210 seconds.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrDtdDb" })]
        public static async Task<(DtdPackageDescriptor? descriptor, byte[]? file)> DownloadLatestDtdZipFromDbAsync(string connStr)
        {
            const string query = @"SELECT TOP(1) ZipFile, ImportAt, Version FROM [DtdPackages] ORDER BY ImportAt DESC";

            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();

            using var cmd = new SqlCommand(query, sqlConnection);
            cmd.CommandTimeout += 180;
            var sw = Stopwatch.StartNew();
            // SequentialAccess streams the row instead of loading it whole, which suits a large
            // zip column. It also means columns must be read in select order.
            var reader = await cmd.ExecuteReaderAsync(CommandBehavior.SequentialAccess);
            if (await reader.ReadAsync())
            {
                // ZipFile, ImportAt and Version are read in the same order as the SELECT. Reading
                // an earlier column after a later one would throw under sequential access.
                var zipFile = (byte[])reader["ZipFile"];
                var dtdPackage = new DtdPackageDescriptor();
                dtdPackage.ImportAt = (DateTimeOffset)reader["ImportAt"];
                dtdPackage.Version = (string)reader["Version"];
                Log.Debug("Downloaded DTD zip ({ZipFileLength} bytes) in {SwElapsedMilliseconds}ms", zipFile.Length, sw.ElapsedMilliseconds);
                return (dtdPackage, zipFile);
            }

            return (null, null);
        }

        /// <summary>
        /// Looks up a DataEncryptionKeys row by name and returns its Value column as a string. It
        /// returns null when no row matches, and an empty string when the stored value is NULL. If
        /// more than one row matches, only the first is read.
        /// </summary>
        [TestSqlCall(new object[] { "$connStrMainDb", "MS_DEK"})]
        public static async Task<string?> FetchSecuredDataEncryptionKeyAsync(string connStr, string name)
        {
            const string query = @"SELECT * FROM DataEncryptionKeys WHERE Name = @Name";

            using var sqlConnection = new SqlConnection(connStr);
            await sqlConnection.OpenAsync();

            using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
            cmd.Parameters["@Name"].Value = name;
            var reader = await cmd.ExecuteReaderAsync();

            string? key = null;
            if (reader.HasRows)
            {
                await reader.ReadAsync();
                key = reader["Value"].ToString();
            }

            return key;
        }
    }
}
