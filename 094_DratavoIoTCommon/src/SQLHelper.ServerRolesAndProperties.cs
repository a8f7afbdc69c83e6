/*
 * Queries SQL Server for the caller's login facts and version, and applies a whitelist of server
 * options. CheckPermissions reads the login token to report sysadmin membership, the current
 * system user and Windows login and group names. GetSqlServerVersionAsync reads the product
 * version and edition. SetSqlServerProperties builds one sp_configure batch from a dictionary.
 * Each method opens and disposes its own connection from the given connection string, so calls
 * share no state.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Dratavo.IoT.Common;
public static partial class SQLHelper
{
    /// <summary>
    /// Returns (is sysadmin, current system user, Windows login and group names); the user lookup
    /// is awaited before the token reader opens on the same connection.
    /// </summary>
    public static async Task<(bool, string, List<string>)> CheckPermissions(string connectionString)
    {
        SqlConnection conn = new SqlConnection(connectionString);
        try
        {
            await conn.OpenAsync();

            var sysAdmin = false;
            var allPermissions = new List<string>();
            string currentSysUser = await FetchCurrentSystemUserAsync(conn.CreateCommand());

            // To fetch server roles and Windows groups
            // ref: Querying the sys.login_token system table https://www.mssqltips.com/sqlservertip/3673/query-the-new-sqlloginfields-function-to-get-all-group-and-role-memberships/
            string sqlStatement = @"SELECT DISTINCT principal_id, name, type FROM sys.login_token WHERE NOT principal_id = 0";
            using SqlCommand command = new SqlCommand(sqlStatement, conn);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var principalName = reader["name"].ToString();
                var principalType = reader["type"].ToString();

                switch (principalType)
                {
                    case "SERVER ROLE":
                        {
                            // The |= keeps the flag true once any server-role row is named
                            // sysadmin; string.Equals here compares ordinally, so case matters.
                            sysAdmin |= principalName.Equals("sysadmin");
                            break;
                        }
                    // Only these two token types add names to the list; rows of any other type are
                    // skipped.
                    case "WINDOWS GROUP":
                    case "WINDOWS LOGIN":
                        {
                            allPermissions.Add(principalName);
                            break;
                        }
                }
            }
            return (sysAdmin, currentSysUser, allPermissions);
        }
        finally
        {
            conn.Dispose();
        }
    }

    public static async Task<(string version, string edition)?> GetSqlServerVersionAsync(string connectionString)
    {
        SqlConnection conn = new SqlConnection(connectionString);
        try
        {
            await conn.OpenAsync();

            var selectQuery = "SELECT SERVERPROPERTY('productversion'), SERVERPROPERTY ('edition')";
            using SqlCommand command = new SqlCommand(selectQuery, conn);
            using SqlDataReader sqlDataReader = await command.ExecuteReaderAsync();

            // Null is returned only when the query yields no row; GetString expects both
            // properties to come back as non-null strings.
            if (await sqlDataReader.ReadAsync())
            {
                return (sqlDataReader.GetString(0), sqlDataReader.GetString(1));
            }

            return null;
        }
        finally
        {
            await conn.DisposeAsync();
        }
    }

    public static async Task SetSqlServerProperties(this Dictionary<string, int> properties, string connectionString)
    {
        // Keys outside this set are dropped without error. Example: {"max server memory (MB)":
        // 4096, "x": 1} yields the preamble, one sp_configure line setting 4096, then RECONFIGURE.
        var allowedKeys = new HashSet<string>
        {
            "max server memory (MB)",
            "min memory per query (KB)",
            "min server memory (MB)",
            "remote login timeout (s)",
            "remote query timeout (s)"
        };

        var propertiesSql = new System.Text.StringBuilder();
        // The memory settings listed are advanced options, which sp_configure accepts only after
        // this is enabled.
        propertiesSql.AppendLine("EXEC sp_configure 'show advanced options', 1;\r\n" +
            "RECONFIGURE;");
        // An unchanged length later means no allowed key matched, so the method returns without
        // contacting the server.
        var preambleLength = propertiesSql.Length;
        foreach (var (key, value) in properties)
        {
            if (allowedKeys.Contains(key))
            {
                Log.Information("Applying sql server property {Key} = {Value}", key, value);
                propertiesSql.AppendLine($"EXEC sp_configure '{key}', '{value}';");
            }
        }

        if (propertiesSql.Length == preambleLength)
        {
            return;
        }
        // A final RECONFIGURE makes the new values take effect.
        propertiesSql.AppendLine("RECONFIGURE;");

        await using var conn= new SqlConnection(connectionString);
        await conn.OpenAsync();

        await using var updatePropertiesCommand= new SqlCommand(propertiesSql.ToString(), conn);
        await updatePropertiesCommand.ExecuteNonQueryAsync();
    }
}
