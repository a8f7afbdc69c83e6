using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

using Microsoft.Data.SqlClient;

using Serilog;

using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Implementation of SettingDatabase service specific for PA.
/// </summary>
public class LoggingServerSettingDatabaseService :
    ILoggingServerSettingDatabaseService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The same key is used by both the read and the write, so they always address one row.
    /// </summary>
    private static readonly string SyslogSettingName = "SyslogConfig";

    /// <summary>
    /// Updates the current Syslog config for logging in the setting database.
    /// </summary>
    /// <param name="config">The Syslog config.</param>
    public async Task SetSyslogConfigAsync(SyslogConfig config)
    {
        await AddOrUpdateSettingAsync(SyslogSettingName, config);
    }

    /// <summary>
    /// Get the syslog config.
    /// </summary>
    public async Task<SyslogConfig?> GetSyslogConfigAsync()
    {
        return await GetSettingAsync<SyslogConfig>(SyslogSettingName);
    }

    /// <summary>
    /// Reading a SQL json without caching.
    /// </summary>
    /// <typeparam name="T">The generic type of setting we are reading.</typeparam>
    /// <param name="name">Name (Key) of the Setting.</param>
    private static async Task<T?> GetSettingAsync<T>(string name)
        where T : class
    {
        // TOP(1) keeps the read to a single row even if more than one row carries the same name.
        const string sqlQuery =
            @"SELECT TOP(1) json FROM dbo.Settings WHERE name = @name";

        using (SqlConnection con = new(MSParameterInfo.SqlConnectionStringLogging.connectionStringUseable))
        using (SqlCommand cmd = new(sqlQuery, con))
        {
            cmd.CommandType = CommandType.Text;
            // The name is bound as a parameter, never concatenated into the query text.
            cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;

            await con.OpenAsync()
                     .ConfigureAwait(false);

            using (SqlDataReader? reader = await cmd.ExecuteReaderAsync()
                                                    .ConfigureAwait(false))
            {
                if (await reader.ReadAsync()
                                .ConfigureAwait(false))
                {
                    string json = reader.GetString(0);
                    // Guards Deserialize, which throws on empty or whitespace input rather than
                    // returning null.
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        return JsonSerializer.Deserialize<T>(json, JsonSerializerUtilities.DefaultOptions);
                    }
                }
            }
        }

        // Reached when no row matches the name, or the stored json is empty or whitespace; callers
        // then get null instead of a deserialization error.
        return default(T);
    }

    /******Update (Upsert) SQL Functions - Direct SQL*******/

    /// <summary>
    /// Update the JSON in the setting table for the specified name.
    /// </summary>
    /// <typeparam name="T">The generic type of setting we are writing.</typeparam>
    /// <param name="setting">THe setting we are updating.</param>
    private static async Task AddOrUpdateSettingAsync<T>(string name, T setting)
        where T : class
    {
        Stopwatch sw = Stopwatch.StartNew();

        using (SqlConnection con = new(MSParameterInfo.SqlConnectionStringLogging.connectionStringUseable))
        using (SqlCommand cmd = new("AddOrUpdateSetting", con))
        {
            // The add-or-update decision happens in the stored procedure, so this method never
            // checks whether the name already exists.
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;
            // Serialized with the same options used by GetSettingAsync, so a config written here
            // reads back with matching property naming.
            cmd.Parameters.Add("@json", SqlDbType.NVarChar).Value = JsonSerializer.Serialize(setting, JsonSerializerUtilities.DefaultOptions);

            await con.OpenAsync()
                     .ConfigureAwait(false);

            await cmd.ExecuteNonQueryAsync()
                     .ConfigureAwait(false);
        }

        sw.Stop();
        // Elapsed time covers opening the connection as well as executing the procedure.
        Log.Debug("Updated setting {Name} to SQL in {SwElapsedMilliseconds}ms", name, sw.ElapsedMilliseconds);
    }
}
