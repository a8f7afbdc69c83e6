/*
 * Reads and writes SQL Server tables that hold cluster component registrations, application
 * configuration entries, feature toggles, settings JSON and uploaded installer and DTD packages.
 * Every public method opens its own SqlConnection from the given connection string and disposes it
 * before returning. Most public entry points wrap a private or Internal method that does the SQL
 * work. The wrapper catches SqlException and then logs and rethrows, returns an empty value, or
 * logs and continues. Configuration upserts pass through a dispatcher that sends dotted keys to an
 * in-place JSON_MODIFY update and plain keys to a JSON merge followed by a flat upsert.
 */
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Json;
using System.Data;

namespace Dratavo.Connect.Common;

public static partial class SQLHelper
{
    /// <summary>
    /// Registers or refreshes this component's row in ClusterManagementServers. An existing row
    /// gets only its ProductVersion and NetworkHost overwritten, so port, weight, disabled state
    /// and activity time stay as stored. A new row starts enabled with weight 0, no disabled
    /// reasons, mode 0 and LastActivityTime set to the server's current time.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "id", "host", 1234, "ver")]
    public static async Task UpdateInstanceClusterComponentAsync
        (string connStr, string componentId, string host, int port, string productVersion)
    {
        // Will insert new row if no there isn't one for this component/deployment combination
        const string query =
            """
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
                END
            """;

        // A SqlException is logged with the component id and rethrown, so callers still see
        // registration failures.
        try
        {
            await using var connection = new SqlConnection(connStr);
            await connection.OpenAsync();
            await using var cmd = new SqlCommand(query, connection);
            cmd.Parameters.Add("@productVersion", SqlDbType.NVarChar);
            cmd.Parameters["@productVersion"].Value = productVersion;
            cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
            cmd.Parameters["@componentId"].Value = componentId;
            cmd.Parameters.Add("@host", SqlDbType.NVarChar);
            cmd.Parameters["@host"].Value = host;
            cmd.Parameters.Add("@port", SqlDbType.Int);
            cmd.Parameters["@port"].Value = port;
            cmd.Parameters.Add("@mode", SqlDbType.Int);
            cmd.Parameters["@mode"].Value = 0; // ComponentMode: full - 0
            await cmd.ExecuteNonQueryAsync();
        }
        catch (SqlException e)
        {
            Log.Error(e, "Fail to update db entry for component {ComponentId}", componentId);
            throw;
        }
    }

    /// <summary>
    /// Callers can receive three kinds of result. A stored host is returned as is, a component with
    /// no row gives null from the internal query, and a SqlException gives an empty string. Check
    /// with string.IsNullOrEmpty rather than only against null.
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

    [TestSqlCall("$connStrMainDb", "id")]
    private static async Task<string> GetHostNameForComponentInternalAsync(string connStr, string componentId)
    {
        // When no row matches, the IF branch produces no result set at all.
        const string query =
            """
                IF EXISTS(SELECT TOP(1) * FROM ClusterManagementServers WHERE ComponentId = @componentId) BEGIN
             SELECT NetworkHost FROM ClusterManagementServers
                    WHERE ComponentId = @componentId
                END
            """;

        await using var connection = new SqlConnection(connStr);
        await connection.OpenAsync();
        await using var cmd = new SqlCommand(query, connection);
        cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
        cmd.Parameters["@componentId"].Value = componentId;
        // ExecuteScalarAsync yields null when no result set comes back, and casting that null to
        // string keeps it null rather than throwing.
        return (string)await cmd.ExecuteScalarAsync();
    }

    /// <summary>
    /// Marks every cluster row except the calling component as disabled and adds the given reason
    /// flags to what is already stored. Because DisabledReasons is combined with bitwise OR,
    /// existing reasons are never cleared. For example, a stored value of 2 with reasons 4 becomes
    /// 6.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "", ComponentClustersDisabledReason.AllOk)]
    public static async Task DisableAllFailoverInstances(string connStr, string componentId, ComponentClustersDisabledReason reasons)
    {
        const string query =
            """

                            UPDATE ClusterManagementServers
                            SET Disabled = 1, DisabledReasons = DisabledReasons | @Reasons
                             WHERE ComponentId <> @componentId
            """;

        try
        {
            await using var connection = new SqlConnection(connStr);
            await connection.OpenAsync();
            await using var cmd = new SqlCommand(query, connection);
            cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
            cmd.Parameters["@componentId"].Value = componentId;
            cmd.Parameters.Add("@Reasons", SqlDbType.BigInt);
            // The flags enum is sent as a 64-bit value so that it lines up with the BigInt
            // parameter used in the OR.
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
    /// A SqlException is logged as a warning and not rethrown. An exception raised partway through
    /// the loop leaves the earlier keys written and the later ones not attempted.
    /// </summary>
    public static async Task AddOrUpdateApplicationConfigsAsync(string connStr, Dictionary<string, string> configs)
    {
        try
        {
            await AddOrUpdateApplicationConfigsInternalAsync(connStr, configs, _defaultAppConfigSchema!);
        }
        catch (SqlException e)
        {
            Log.Warning(e, "Fail to insert/update ApplicationConfigs");
        }
    }

    /// <summary>
    /// Opens one connection and processes the entries one at a time in dictionary order, reusing
    /// that connection for every command. The schema argument supplies the table and column names
    /// that the helper queries insert into their SQL text.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "$configDict")]
    private static async Task AddOrUpdateApplicationConfigsInternalAsync(string connStr,
        Dictionary<string, string> configs, ApplicationConfigTableSchema schema, char keyPathSeparator = '.')
    {
        await using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        Log.Debug("Upserting {SqlConnectionDatabase} following application configs {Join}", sqlConnection.Database,
            string.Join(',', configs.Keys));

        // When the value is a json and the key contains keyPathSeparator
        // Sample json1 key:  "Feature.Setting1": [1,2,3]  
        // Sample json2 key:  "Feature": { "Setting1 - [1,2,3] }
        // json1 style should generate json2 style
        // json2 style should be unaffected

        // When the value is a json, and key doesn't contain keyPathSeparator
        // if an entry for that key exists in the database AND
        // if the existing database entry is a json THEN
        // perform a json merge (db wins)

        foreach (var kvp in configs)
        {

            // The nested and merge helpers catch their own errors, but the flat upsert does not. A
            // SqlException from it ends the loop and reaches the public wrapper.
            if (kvp.Key.Contains(keyPathSeparator))
            {
                await AddOrUpdateApplicationConfigsNestedAsync(sqlConnection, kvp, keyPathSeparator, schema);
            }
            else
            {
                var mergedKvp = await MergeJsonAppSettingsWithDbValue(sqlConnection, kvp, schema);
                await AddOrUpdateApplicationConfigsInternalFlatAsync(sqlConnection, mergedKvp, schema);
            }
        }
    }

    /// <summary>
    /// Writes one value into the JSON document stored under the first key segment without replacing
    /// the rest of that document. It only issues an UPDATE, so when no row exists for the root key
    /// nothing is written and no error is raised.
    /// </summary>
    private static async Task AddOrUpdateApplicationConfigsNestedAsync(
        SqlConnection sqlConnection,
        KeyValuePair<string, string> kvp,
        char keyPathSeparator, ApplicationConfigTableSchema schema)
    {

        var keyPath = kvp.Key.Split(keyPathSeparator);

        // Empty segments, as in "Feature..Setting" or ".Setting", would produce an invalid JSON
        // path, so such keys are logged and skipped.
        if (keyPath.Length < 2 || keyPath.Contains(string.Empty))
        {
            Log.Error("Invalid config override, key path = {KvpKey}", kvp.Key);
            return;
        }

        var rootKey = keyPath[0];
        // For example, "Feature.Sub.Setting1" gives root key "Feature" and path "$.Sub.Setting1".
        // The path always uses '.' whatever separator was used to split the key.
        var jsonPath = $"$.{string.Join('.', keyPath.Skip(1))}";
        object value;
        SqlDbType dType;
        // Parsing is tried in the order int, bool, double, then string. So "42" is sent as Int,
        // "true" as Bit, "1.5" as Float and anything else as NVarChar. The typed parameter lets
        // JSON_MODIFY store numbers and booleans as JSON literals instead of quoted strings.
        if (Int32.TryParse(kvp.Value, out var vInt))
        {
            value = vInt;
            dType = SqlDbType.Int;
        }
        else if (Boolean.TryParse(kvp.Value, out var vBool))
        {
            value = vBool;
            dType = SqlDbType.Bit;
        }
        else if (Double.TryParse(kvp.Value, out var vDouble))
        {
            value = vDouble;
            dType = SqlDbType.Float;
        }
        else
        {
            value = kvp.Value;
            dType = SqlDbType.NVarChar;
        }

        try
        {
            var query = $"""

                                     UPDATE [{schema.Table}] 
                                     SET [{schema.ValueColumn}] = JSON_MODIFY([{schema.ValueColumn}], @jsonPath, @value) 
                                     WHERE [{schema.KeyColumn}] = @parentKey
                         """;

            await using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@parentKey", SqlDbType.NVarChar).Value = rootKey;
            cmd.Parameters.Add("@jsonPath", SqlDbType.NVarChar).Value = jsonPath;
            cmd.Parameters.Add("@value", dType).Value = value;

            await cmd.ExecuteNonQueryAsync();
        }
        catch (SqlException e)
        {
            // A failure is logged and swallowed, so the caller's loop moves on to the next entry.
            Log.Error(e, "Fail to insert/update nested json ApplicationConfigs; key path = {KvpKey}", kvp.Key);
        }
    }

    /// <summary>
    /// Inserts the key when it is absent and overwrites the value when it is present. The INSERT
    /// has no column list, so it relies on the schema's table holding exactly a key column followed
    /// by a value column.
    /// </summary>
    private static async Task AddOrUpdateApplicationConfigsInternalFlatAsync(SqlConnection sqlConnection, KeyValuePair<string, string> kvp, ApplicationConfigTableSchema schema)
    {
        var query = $"""

                             IF EXISTS(SELECT TOP(1) * FROM [{schema.Table}] WHERE [{schema.KeyColumn}] = @key) BEGIN
                      UPDATE [{schema.Table}] SET [{schema.ValueColumn}] = @value WHERE [{schema.KeyColumn}] = @key
                     END ELSE BEGIN
                         INSERT INTO [{schema.Table}] VALUES (@key, @value)
                     END
                     """;

        await using var cmd = new SqlCommand(query, sqlConnection);
        cmd.Parameters.Add("@key", SqlDbType.NVarChar);
        cmd.Parameters["@key"].Value = kvp.Key;
        cmd.Parameters.Add("@value", SqlDbType.NVarChar);
        cmd.Parameters["@value"].Value = kvp.Value;
        await cmd.ExecuteNonQueryAsync();
    }

    private static async Task<KeyValuePair<string, string>> MergeJsonAppSettingsWithDbValue(SqlConnection sqlConnection, KeyValuePair<string, string> kvp, ApplicationConfigTableSchema schema)
    {
        // Non-JSON values skip the database lookup entirely and are written as given.
        if (!JsonConfig.IsJson(kvp.Value))
            return kvp;

        // The lookup runs on the same open connection that the later upsert uses.
        var dbValue = await GetAppConfigSettingAsync(sqlConnection, kvp.Key, schema);

        if (string.IsNullOrEmpty(dbValue) || !JsonConfig.IsJson(dbValue))
        {
            Log.Debug("Aborting json config merge. Setting ({KvpKey}) not found in DB app settings or is not JSON", kvp.Key);
            return kvp; // DB value must be a json type, as well for the merge to work
        }

        // Both the missing-or-non-JSON case and any merge exception fall back to the unmodified
        // incoming pair. The flat upsert then overwrites the stored value with it.
        var jsonconfig = JsonConfig.Create();

        try
        {
            // The two final arguments are an empty set and null, passed straight through to the
            // merge.
            string mergedJson = jsonconfig.MergeJson(kvp.Value, dbValue, new HashSet<string>(), null);
            return new KeyValuePair<string, string>(kvp.Key, mergedJson);
        }
        catch (Exception e)
        {
            Log.Debug(e, "Aborting json config merge. Failed to merge the 2 json values");
            return kvp;
        }
    }

    /// <summary>
    /// Returns the stored value as text, or null when the row is missing, the column is DBNull, or
    /// the query throws. Because every exception is caught here, a failing query looks the same as
    /// a missing key to callers.
    /// </summary>
    private static async Task<string?> GetAppConfigSettingAsync(SqlConnection sqlConnection, string settingKey, ApplicationConfigTableSchema schema)
    {
        var query = $"SELECT TOP(1) [{schema.ValueColumn}] FROM [{schema.Table}] WHERE [{schema.KeyColumn}] = @key";

        try
        {
            await using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@key", SqlDbType.NVarChar);
            cmd.Parameters["@key"].Value = settingKey;
            object value = await cmd.ExecuteScalarAsync();
            return value != null && value != DBNull.Value ? value.ToString() : null;
        }
        catch (Exception e)
        {
            Log.Debug(e, "Key ({SettingKey}) not found in app configs DB table", settingKey);
            return null;
        }
    }

    /// <summary>
    /// Runs the same upsert pipeline as AddOrUpdateApplicationConfigsAsync but targets the logging
    /// service's configuration schema.
    /// </summary>
    public static async Task AddOrUpdateLoggingServiceSettingsAsync(string connStr, Dictionary<string, string> configs)
    {
        try
        {
            await AddOrUpdateApplicationConfigsInternalAsync(connStr, configs, _loggingServiceAppConfigSchema!);
        }
        catch (SqlException e)
        {
            Log.Warning(e, "Fail to insert/update ApplicationConfigs");
        }
    }

    /// <summary>
    /// Any SqlException is logged as a warning and discarded, so a toggle that fails to save is not
    /// reported to the caller.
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
    /// Upserts a single toggle. The INSERT relies on FeatureToggles having name and enabled columns
    /// in that order. Called directly, this method lets SqlException propagate.
    /// </summary>
    [TestSqlCall("$connStrMainDb", "VisualizationEdit", true)]
    public static async Task AddOrUpdateMsFeatureToggleInternalAsync(string connStr, string toggleName, bool isEnabled)
    {
        var query = $"""

                             IF EXISTS(SELECT TOP(1) * FROM [FeatureToggles] WHERE [ToggleName] = @toggleName) BEGIN
                      UPDATE [FeatureToggles] SET [IsEnabled] = @isEnabled WHERE [ToggleName] = @toggleName
                     END ELSE BEGIN
                         INSERT INTO [FeatureToggles] VALUES (@toggleName, @isEnabled)
                     END
                     """;

        await using var connection = new SqlConnection(connStr);
        await connection.OpenAsync();
        await using var cmd = new SqlCommand(query, connection);
        cmd.Parameters.Add("@toggleName", SqlDbType.NVarChar);
        cmd.Parameters["@toggleName"].Value = toggleName;
        cmd.Parameters.Add("@isEnabled", SqlDbType.Bit);
        cmd.Parameters["@isEnabled"].Value = isEnabled;
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Gets the settings json from the database.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="name">The name of the setting.</param>
    /// <returns>The settings json if found, NULL otherwise.</returns>
    public static async Task<string?> GetSettingJsonFromDbAsync(string connectionString, string name)
    {
        await using var sqlConnection = new SqlConnection(connectionString);
        await sqlConnection.OpenAsync();

        const string selectStr = $"SELECT TOP(1) [Json] FROM [dbo].[Settings] WHERE [Name] = @name";

        await using var cmd = new SqlCommand(selectStr, sqlConnection);
        // The name parameter is sized to 256 characters.
        cmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = name;
        // The "as string" cast turns both a missing row and a DBNull column into null.
        return await cmd.ExecuteScalarAsync() as string;
    }

    /// <summary>
    /// A failure to open the connection propagates, but query errors are turned into null by
    /// GetAppConfigSettingAsync.
    /// </summary>
    public static async Task<string?> GetApplicationConfigFromDbAsync(string connectionString, string key)
    {
        await using var sqlConnection = new SqlConnection(connectionString);
        await sqlConnection.OpenAsync();
        return await GetAppConfigSettingAsync(sqlConnection, key, _defaultAppConfigSchema);
    }

    /// <summary>
    /// Gets the application configs from the database.
    /// Returns a <see cref="Dictionary{TKey,TValue}"/> storing the string keys and associated string values of application configurations.
    /// </summary>
    public static async Task<Dictionary<string, string>> GetApplicationConfigsFromDbAsync(string connStr, IReadOnlyList<string?> configKeys)
    {
        try
        {
            // On a SqlException every value read so far is discarded and the caller gets an empty
            // dictionary.
            return await GetApplicationConfigsFromDbInternalAsync(connStr, configKeys, _defaultAppConfigSchema);
        }
        catch (SqlException e)
        {
            Log.Warning(e, "Fail to load configs");
        }
        return new Dictionary<string, string>();
    }

    [TestSqlCall("$connStrMainDb", "$configStrList")]
    private static async Task<Dictionary<string, string>> GetApplicationConfigsFromDbInternalAsync(string connStr, IReadOnlyList<string?> configKeys, ApplicationConfigTableSchema schema)
    {
        // Issues one single-row query per key over a shared connection. Keys with no row are
        // absent from the result rather than mapped to null.
        var query = $@"SELECT TOP(1) [{schema.ValueColumn}] FROM [{schema.Table}] WHERE [{schema.KeyColumn}] = @key";
        var result = new Dictionary<string, string>();
        // Null keys are dropped, but empty strings are still queried.
        var nonEmptyKeys = configKeys.Where(x => x != null);

        await using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();

        foreach (var key in nonEmptyKeys)
        {
            await using var cmd = new SqlCommand(query, sqlConnection);
            cmd.Parameters.Add("@key", SqlDbType.NVarChar);
            cmd.Parameters["@key"].Value = key;
            // The reader is disposed at the end of each iteration, before the next command runs on
            // the same connection.
            await using var reader = await cmd.ExecuteReaderAsync();

            if (reader.HasRows)
            {
                await reader.ReadAsync(); // We should have only 1 row with this ID
                // A DBNull value becomes an empty string here. A key repeated in configKeys makes
                // Dictionary.Add throw ArgumentException, which the public wrapper does not catch.
                result.Add(key, reader[schema.ValueColumn].ToString());
            }
        }
        return result;
    }

    /// <summary>
    /// Leaves DtdPackages holding exactly one row, the new package, by emptying the table and then
    /// inserting. The two commands run separately, with no transaction around them.
    /// </summary>
    [TestSqlCall("$connStrDtdDb", new byte[] { }, "$dateTimeOffset", "1.0")]
    public static async Task ReplaceLatestDtdZipInDbAsync(string connStr, byte[] zipBinary, DateTimeOffset importAt, string version)
    {
        const string truncateQuery = "TRUNCATE TABLE [DtdPackages]";
        const string insertQuery = "INSERT INTO [DtdPackages] (ZipFile, ImportAt, Version) VALUES (@zipBinary, @importAt, @version)";
        await using (var sqlConnection = new SqlConnection(connStr))
        {
            await sqlConnection.OpenAsync();

            {
                await using var truncateCmd = new SqlCommand(truncateQuery, sqlConnection);
                // SqlCommand's default timeout is 30 seconds, so the truncate gets 90 seconds in
                // total.
                truncateCmd.CommandTimeout += 60; // 60s more than default

                var sw = System.Diagnostics.Stopwatch.StartNew();
                await truncateCmd.ExecuteNonQueryAsync();
                Log.Debug("Truncated DTD table in in {SwElapsedMilliseconds}ms", sw.ElapsedMilliseconds);
            }

            {
                await using var truncateCmd = new SqlCommand(insertQuery, sqlConnection);
                truncateCmd.Parameters.Add("@zipBinary", SqlDbType.VarBinary);
                truncateCmd.Parameters["@zipBinary"].Value = zipBinary;
                truncateCmd.Parameters.Add("@importAt", SqlDbType.DateTimeOffset);
                truncateCmd.Parameters["@importAt"].Value = importAt;
                truncateCmd.Parameters.Add("@version", SqlDbType.NVarChar);
                truncateCmd.Parameters["@version"].Value = version;
                // With the default of 30 seconds this gives the upload 270 seconds, leaving room
                // for large zip files.
                truncateCmd.CommandTimeout += 240; // 240 more than default

                var sw = System.Diagnostics.Stopwatch.StartNew();
                await truncateCmd.ExecuteNonQueryAsync();
                Log.Debug("Uploaded DTD zip ({ZipBinaryLength} bytes) in {SwElapsedMilliseconds}ms", zipBinary.Length, sw.ElapsedMilliseconds);
            }
        }
    }
    /// <summary>
    /// Maps each runtime to the version of its stored installer. Rows with a null or empty runtime
    /// or version are skipped. If two rows parse to the same RuntimeIdentifier, the later one read
    /// wins because the indexer overwrites.
    /// </summary>
    [TestSqlCall("$connStrDtdDb")]
    public static async Task<Dictionary<RuntimeIdentifier, string>> GetPortableInstallerPackageVersionAsync(string connStr)
    {
        Log.Debug("Getting existing portable installer package version");
        const string selectQuery = "SELECT [RuntimeIdentifier], [Version] FROM [InstallerPackages]";

        await using var sqlConnection = new SqlConnection(connStr);
        await sqlConnection.OpenAsync();
        await using var command = new SqlCommand(selectQuery, sqlConnection);
        // This replaces the default command timeout with the shared ConnectTimeoutSeconds value.
        command.CommandTimeout = ConnectTimeoutSeconds;

        var result = new Dictionary<RuntimeIdentifier, string>();
        var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var runtimeString = reader.IsDBNull(0) ? null : reader.GetString(0);
            var version = reader.IsDBNull(1) ? null : reader.GetString(1);
            if (string.IsNullOrEmpty(runtimeString) || string.IsNullOrEmpty(version))
                continue;

            RuntimeIdentifier runtimeId = RuntimeIdentifier.ParseSafely(runtimeString);
            result[runtimeId] = version;
        }

        return result;
    }

    /// <summary>
    /// Replaces the stored installer for one runtime by deleting its rows and then inserting the
    /// new file. The insert also stores a SHA-256 hash of the file and a null token. Installers for
    /// other runtimes are left untouched.
    /// </summary>
    [TestSqlCall("$connStrDtdDb", new byte[] { }, "$dateTimeOffset", "1.0")]
    public static async Task ReplaceInstallerFileInDbAsync(string connStr, byte[] file, DateTimeOffset importAt, string version, string runtime)
    {
        await using (var sqlConnection = new SqlConnection(connStr))
        {
            await sqlConnection.OpenAsync();

            const string deleteQuery = "DELETE FROM [InstallerPackages] WHERE [RuntimeIdentifier] = @runtime";
            {
                await using var cmd = new SqlCommand(deleteQuery, sqlConnection);
                cmd.Parameters.Add("@runtime", SqlDbType.NVarChar);
                // The runtime is lower-cased in both the delete and the insert, so a later call
                // with different casing still finds and removes the row it stored.
                cmd.Parameters["@runtime"].Value = runtime.ToLowerInvariant();
                cmd.CommandTimeout = 90;
                var sw = System.Diagnostics.Stopwatch.StartNew();
                await cmd.ExecuteNonQueryAsync();
                Log.Debug("Deleted {Runtime} Installer in {SwElapsedMilliseconds}ms", runtime, sw.ElapsedMilliseconds);
            }

            const string insertQuery = @"INSERT INTO [InstallerPackages] ([File], [ImportAt], [Version], [Sha256Hash], [Token], [RuntimeIdentifier])
VALUES (@file, @importAt, @version, @sha256Hash, @token, @runtime);";
            {
                await using var cmd = new SqlCommand(insertQuery, sqlConnection);
                cmd.Parameters.Add("@file", SqlDbType.VarBinary);
                cmd.Parameters["@file"].Value = file;
                cmd.Parameters.Add("@importAt", SqlDbType.DateTimeOffset);
                cmd.Parameters["@importAt"].Value = importAt;
                cmd.Parameters.Add("@version", SqlDbType.NVarChar);
                cmd.Parameters["@version"].Value = version;
                cmd.Parameters.Add("@sha256Hash", SqlDbType.NVarChar);
                // The hash is computed from the same bytes that are uploaded, so the stored hash
                // always matches the stored file.
                cmd.Parameters["@sha256Hash"].Value = HashHelper.ComputeSha256Hash(file);
                cmd.Parameters.Add("@token", SqlDbType.NVarChar);
                cmd.Parameters["@token"].Value = DBNull.Value;
                cmd.Parameters.Add("@runtime", SqlDbType.NVarChar);
                cmd.Parameters["@runtime"].Value = runtime.ToLowerInvariant();
                // The upload gets a fixed 600-second timeout, compared with 90 seconds for the
                // delete.
                cmd.CommandTimeout = 600;
                var sw = System.Diagnostics.Stopwatch.StartNew();
                await cmd.ExecuteNonQueryAsync();
                Log.Debug("Uploaded {Runtime} Installer file ({FileLength} bytes) in {SwElapsedMilliseconds}ms", runtime, file.Length, sw.ElapsedMilliseconds);
            }
        }
    }
}
