/*
 * Reads the current login's role membership and the server's version and edition, and writes a
 * fixed set of SQL Server configuration options. Each method opens its own connection from the
 * given connection string, so the methods share no state and need no call order.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Retry;
using Serilog;

namespace Dratavo.Connect.Common;

public static partial class SQLHelper
{
    public static async Task<(bool IsSysAdmin, string LoggedInUser, List<string> EffectiveLoginRoles)> FetchRoleInformationAsync(string connectionString)
    {
        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();

        var isSysAdmin = false;

        List<string> effectiveLoginRoles = [];

        // The current user is fetched before the reader below is opened, because a connection with
        // an open reader cannot run another command unless MARS is enabled.
        var loggedInUser = await FetchCurrentSystemUserAsync(connection.CreateCommand());

        using var command = new SqlCommand("SELECT DISTINCT principal_id, name, type FROM sys.login_token WHERE NOT principal_id = 0", connection);


        using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var name = reader["name"].ToString()!;
            var type = reader["type"].ToString()!;

            switch (type)
            {
                case "SERVER ROLE":
                    // The match on "sysadmin" is exact and case-sensitive, and once a row sets the
                    // flag, later rows cannot clear it.
                    isSysAdmin = isSysAdmin || name.Equals("sysadmin");
                    break;
                // Only Windows logins and groups are collected; rows of any other token type are
                // skipped.
                case "WINDOWS LOGIN" or "WINDOWS GROUP":
                    effectiveLoginRoles.Add(name);
                    break;
            }
        }

        return (isSysAdmin, loggedInUser, effectiveLoginRoles);
    }

    public static async Task<(string? Version, string? Edition)?> FetchServerVersionAsync(string connectionString)
    {
        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();

        await using var command = new SqlCommand("SELECT SERVERPROPERTY('productversion'), SERVERPROPERTY ('edition')", connection);
        await using var reader = await command.ExecuteReaderAsync();

        if (await reader.ReadAsync())
            return (Version: reader.GetString(0), Edition: reader.GetString(1));

        // Null means the query returned no row.
        return null;
    }

    public static async Task ApplyServerPropertiesAsync(string connectionString, Dictionary<string, int> properties)
    {
        // Only keys in this set are applied; any other key in the dictionary is skipped without an
        // error.
        HashSet<string> allowedProperties =
        [
            "max server memory (MB)",
            "min memory per query (KB)",
            "min server memory (MB)",
            "remote login timeout (s)",
            "remote query timeout (s)"
        ];

        var sqlBuilder = new System.Text.StringBuilder();

        sqlBuilder.AppendLine("""
                              EXEC sp_configure 'show advanced options', 1;
                              RECONFIGURE;
                              """);

        var headerLength = sqlBuilder.Length;

        foreach (var (key, value) in properties)
        {
            if (allowedProperties.Contains(key))
            {
                Log.Information("Applying sql server property {Key} = {Value}", key, value);
                // For example, the key "max server memory (MB)" with value 4096 adds one EXEC line
                // for that option.
                sqlBuilder.AppendLine($"EXEC sp_configure '{key}', '{value}';");
            }
        }

        // If no allowed key was appended, the batch holds only the header, so no connection is
        // opened.
        if (sqlBuilder.Length == headerLength)
            return;

        sqlBuilder.AppendLine("RECONFIGURE;");

        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();

        await using var command = new SqlCommand(sqlBuilder.ToString(), connection);
        await command.ExecuteNonQueryAsync();
    }
}
