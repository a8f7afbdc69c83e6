/*
 * Adds a token to file references stored inside rule JSON and action configuration JSON. Up runs
 * one routine twice, for Rules and then for ActionConfiguration, each time with a pair of SQL
 * texts: a select that finds file entries without a token, and an update template that rewrites
 * one entry. The select runs immediately against the configured connection. The token is taken in
 * C# from each entry's Url, and the resulting updates are handed to the MigrationBuilder to run
 * when the migration is applied.
 */
using System;
using System.Data;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Definitions.ParsingUtilities;
using Dratavo.IoT.Common.Json;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

// IOT-22497: Add token to FileDataRaw

[DbContext(typeof(ApplicationDbContext))]
[Migration("20250408134549_IOT-22497")]
public partial class IOT22497 : Migration
{
    /// <summary>
    /// Shreds each rule's RuleJson through every element of $.actions, every property of its
    /// inputs, and the first item of that input's values array. A row is returned only where that
    /// item is JSON, has no token and has a sha256Hash. JsonPathToUpdate points back at that item,
    /// so action 2 with input "file" gives $.actions[2].inputs."file".values[0].
    /// </summary>
    private const string RuleGetFileData = """
                                                SELECT
                                                    R.Id,
                                                	FileDataRaw,
                                                    CONCAT(
                                                        '$.actions[', ActionIndex.[key], '].inputs."', InputNode.[key],
                                                        '".values[0]'
                                                    ) AS JsonPathToUpdate
                                                FROM Rules R
                                                CROSS APPLY OpenJson(R.RuleJson, '$.actions') AS ActionIndex
                                                CROSS APPLY (SELECT CAST(ActionIndex.[value] AS nvarchar(max)) AS ActionJson) AS Action
                                                CROSS APPLY OpenJson(Action.ActionJson)
                                                    WITH (
                                                        inputs nvarchar(max) '$.inputs' AS JSON
                                                    )
                                                CROSS APPLY OpenJson(inputs) AS InputNode
                                                CROSS APPLY OpenJson(InputNode.[value])
                                                    WITH (
                                                        FileDataRaw nvarchar(max) '$.values[0]'
                                                    )
                                                CROSS APPLY OpenJson(FileDataRaw, '$')
                                                    WITH (
                                                        token nvarchar(max) '$.token',
                                                		sha254Hash nvarchar(max) '$.sha256Hash'
                                                    )
                                                WHERE ISJSON(FileDataRaw) > 0 AND token IS NULL AND sha254Hash IS NOT NULL
                                                """;

    /// <summary>
    /// Works like the rule query, but ActionConfigurationInputs is itself the array of actions, so
    /// the path starts at the root, for example $[2].inputs."file".values[0].
    /// </summary>
    private const string ConfigurationGetFileData = """
                                                        SELECT
                                                            R.Id,
                                                        	FileDataRaw,
                                                            CONCAT(
                                                                '$[', ActionIndex.[key], '].inputs."', InputNode.[key],
                                                                '".values[0]'
                                                            ) AS JsonPathToUpdate
                                                        FROM ActionConfiguration R
                                                        CROSS APPLY OpenJson(R.ActionConfigurationInputs, '$') AS ActionIndex
                                                        CROSS APPLY (SELECT CAST(ActionIndex.[value] AS nvarchar(max)) AS ActionJson) AS Action
                                                        CROSS APPLY OpenJson(Action.ActionJson)
                                                            WITH (
                                                                inputs nvarchar(max) '$.inputs' AS JSON
                                                            )
                                                        CROSS APPLY OpenJson(inputs) AS InputNode
                                                        CROSS APPLY OpenJson(InputNode.[value])
                                                            WITH (
                                                                FileDataRaw nvarchar(max) '$.values[0]'
                                                            )
                                                        CROSS APPLY OpenJson(FileDataRaw, '$')
                                                            WITH (
                                                                token nvarchar(max) '$.token',
                                                        		sha254Hash nvarchar(max) '$.sha256Hash'
                                                            )
                                                        WHERE ISJSON(FileDataRaw) > 0 AND token IS NULL AND sha254Hash IS NOT NULL
                                                        """;


    /// <summary>
    /// This is a composite format template where {0} is the JSON path, {1} the new entry and {2}
    /// the row Id. {0} and {1} sit inside SQL string literals, so their arguments need their quotes
    /// doubled first.
    /// </summary>
    private const string RuleUpdateFileData = """
                                                UPDATE R
                                                SET R.RuleJson = JSON_MODIFY(R.RuleJson, '{0}', '{1}')
                                                FROM Rules R WHERE R.Id = {2}
                                                """;

    /// <summary>
    /// Has the same shape as the rule template but targets ActionConfiguration rows.
    /// </summary>
    private const string ConfigurationUpdateFileData = """
                                                           UPDATE A
                                                           SET A.ActionConfigurationInputs = JSON_MODIFY(A.ActionConfigurationInputs, '{0}', '{1}')
                                                           FROM ActionConfiguration A WHERE A.Id = {2}
                                                           """;

    private static readonly ILogger Log = LogManager.Instance.ForContext<IOT22497>();

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The select has to run now to build the update statements, so it uses this configured
        // connection string.
        var connectionString = Config.ManagementServerConnection;

        Log.Debug("Updating FileToken in rules...");
        UpdateFileToken(connectionString, migrationBuilder, RuleGetFileData, RuleUpdateFileData);

        Log.Debug("Updating FileToken in configurations...");
        UpdateFileToken(connectionString, migrationBuilder, ConfigurationGetFileData, ConfigurationUpdateFileData);
    }

    /// <summary>
    /// Each matching row gives one UPDATE keyed by Id plus path. A rule with several file inputs
    /// therefore yields several statements, each of which rewrites a single values[0] entry.
    /// </summary>
    private void UpdateFileToken(string connectionString, MigrationBuilder migrationBuilder, string getFileDataQuery, string updateFileDataQuery)
    {
        try
        {
            // Up is synchronous, so the async query is blocked on here, and its rows decide which
            // statements get added.
            var fileDataList = SQLHelper.ExecQueryDataTableAsync(connectionString, getFileDataQuery).ConfigureAwait(false).GetAwaiter().GetResult();
            Log.Debug($"Found {fileDataList.Rows.Count} items that need update.");

            foreach (var row in fileDataList.Select())
            {
                var id = (int)row["Id"];
                var jsonPath = (string)row["JsonPathToUpdate"];
                var fileStoreView = JsonSerializer.Deserialize<FileStoreView>((string)row["FileDataRaw"], JsonSerializerUtilities.DefaultOptions);
                // The token comes only from the entry's Url, and every other deserialized field is
                // written back as it was read.
                var token = FileStoreUrlParser.ExtractToken(fileStoreView.Url);

                // An empty or null token leaves that entry unchanged, and the loop moves on to the
                // next row.
                if (string.IsNullOrEmpty(token))
                {
                    Log.Warning($"Attempted to extract token from {fileStoreView.Url} results in empty token.");
                    continue;
                }

                fileStoreView.Token = token;
                var updatedFileDataRow = JsonSerializer.Serialize(fileStoreView, JsonSerializerUtilities.DefaultOptions);
                // Doubling single quotes keeps the path and the value inside their literals, so a
                // Url containing O'Neil is written as O''Neil. The id is an int and goes in bare.
                var updateQuery = string.Format(updateFileDataQuery, jsonPath.Replace("'", "''"), updatedFileDataRow.Replace("'", "''"), id);

                // This only adds the statement to the migration's operations, and it is executed
                // later along with them.
                migrationBuilder.Sql(updateQuery);
                Log.Debug($"Updated {id}.");
            }
        }
        catch (Exception ex)
        {
            // A failure in the read or in the loop is logged and not rethrown. Up then goes on,
            // and statements added before the failure stay in the builder.
            Log.Error(ex, "Error updating file token");
        }
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }

}
