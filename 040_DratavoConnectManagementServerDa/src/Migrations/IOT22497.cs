/*
 * Fills in a missing file token inside the JSON stored in the Rules and ActionConfiguration tables
 * when the migration is applied. A select runs at once against the configured connection and finds
 * each action input whose first value is file data with a sha256Hash but no token. For each match
 * the token is taken from the file's URL and an update is queued on the migration builder. The
 * update writes the completed file data back at the exact JSON path of that input.
 */
using System;
using System.Data;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

#nullable disable

[DbContext(typeof(ApplicationDbContext))]
[Migration("20250408134549_IOT-22497")]
public partial class IOT22497 : Migration
{
    private static readonly ILogger Log = Serilog.Log.ForContext<IOT22497>();
    /// <summary>
    /// Walks each entry of $.actions, then each key of its inputs, then that input's values[0],
    /// keeping only values that are JSON with a hash and no token; for action index 2 and input key
    /// "file" the path is $.actions[2].inputs."file".values[0].
    /// </summary>
    const string RuleGetFileData = 
"SELECT\r\n    R.Id,\r\n\tFileDataRaw,\r\n    CONCAT(\r\n        '$.actions[', ActionIndex.[key], '].inputs.\"', InputNode.[key],\r\n        '\".values[0]'\r\n    ) AS JsonPathToUpdate\r\nFROM Rules R\r\nCROSS APPLY OpenJson(R.RuleJson, '$.actions') AS ActionIndex\r\nCROSS APPLY (SELECT CAST(ActionIndex.[value] AS nvarchar(max)) AS ActionJson) AS Action\r\nCROSS APPLY OpenJson(Action.ActionJson)\r\n    WITH (\r\n        inputs nvarchar(max) '$.inputs' AS JSON\r\n    )\r\nCROSS APPLY OpenJson(inputs) AS InputNode\r\nCROSS APPLY OpenJson(InputNode.[value])\r\n    WITH (\r\n        FileDataRaw nvarchar(max) '$.values[0]'\r\n    )\r\nCROSS APPLY OpenJson(FileDataRaw, '$')\r\n    WITH (\r\n        token nvarchar(max) '$.token',\r\n\t\tsha254Hash nvarchar(max) '$.sha256Hash'\r\n    )\r\nWHERE ISJSON(FileDataRaw) > 0 AND token IS NULL AND sha254Hash IS NOT NULL";
    /// <summary>
    /// Same search, but ActionConfigurationInputs has an array at its root, so the built path
    /// starts with $[index] instead of $.actions[index].
    /// </summary>
    const string ConfigurationGetFileData =
"SELECT\r\n    R.Id,\r\n\tFileDataRaw,\r\n    CONCAT(\r\n        '$[', ActionIndex.[key], '].inputs.\"', InputNode.[key],\r\n        '\".values[0]'\r\n    ) AS JsonPathToUpdate\r\nFROM ActionConfiguration R\r\nCROSS APPLY OpenJson(R.ActionConfigurationInputs, '$') AS ActionIndex\r\nCROSS APPLY (SELECT CAST(ActionIndex.[value] AS nvarchar(max)) AS ActionJson) AS Action\r\nCROSS APPLY OpenJson(Action.ActionJson)\r\n    WITH (\r\n        inputs nvarchar(max) '$.inputs' AS JSON\r\n    )\r\nCROSS APPLY OpenJson(inputs) AS InputNode\r\nCROSS APPLY OpenJson(InputNode.[value])\r\n    WITH (\r\n        FileDataRaw nvarchar(max) '$.values[0]'\r\n    )\r\nCROSS APPLY OpenJson(FileDataRaw, '$')\r\n    WITH (\r\n        token nvarchar(max) '$.token',\r\n\t\tsha254Hash nvarchar(max) '$.sha256Hash'\r\n    )\r\nWHERE ISJSON(FileDataRaw) > 0 AND token IS NULL AND sha254Hash IS NOT NULL";

    /// <summary>
    /// Filled by string.Format with {0} the JSON path, {1} the new file data and {2} the row id;
    /// the caller doubles single quotes before filling.
    /// </summary>
    const string RuleUpdateFileData =
"UPDATE R\r\nSET R.RuleJson = JSON_MODIFY(R.RuleJson, '{0}', '{1}')\r\nFROM Rules R WHERE R.Id = {2}";
    const string ConfigurationUpdateFileData =
"UPDATE A\r\nSET A.ActionConfigurationInputs = JSON_MODIFY(A.ActionConfigurationInputs, '{0}', '{1}')\r\nFROM ActionConfiguration A WHERE A.Id = {2}";

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The select must run now, while the migration is being built, so it uses its own
        // connection string rather than the migration's.
        string connectionString = Config.ManagementServerConnection;

        Log.Debug("Updating FileToken in rules...");
        UpdateFileToken(connectionString, migrationBuilder, RuleGetFileData, RuleUpdateFileData);

        Log.Debug("Updating FileToken in configurations...");
        UpdateFileToken(connectionString, migrationBuilder, ConfigurationGetFileData, ConfigurationUpdateFileData);
    }

    void UpdateFileToken(string connectionString, MigrationBuilder migrationBuilder, string getFileDataQuery, string updateFileDataQuery)
    {
        try
        {
            // Up is synchronous, so the async query is waited on here.
            DataTable itemsToUpdate = SQLHelper.ExecQueryDataTableAsync(connectionString, getFileDataQuery)
                .ConfigureAwait(false).GetAwaiter().GetResult();
            Log.Debug($"Found {itemsToUpdate.Rows.Count} items that need update.");

            // One row per matching input, so a single rule or configuration can yield several
            // updates, each at its own path.
            foreach (DataRow dataRow in itemsToUpdate.Select())
            {
                int id = (int)dataRow["Id"];
                string jsonPath = (string)dataRow["JsonPathToUpdate"];

                FileStoreView fileStoreView = JsonSerializer.Deserialize<FileStoreView>((string)dataRow["FileDataRaw"], JsonSerializerUtilities.DefaultOptions);
                string token = FileStoreUrlParser.ExtractToken(fileStoreView!.Url);

                // Rows with no extractable token get no update and keep matching the select query.
                if (string.IsNullOrEmpty(token))
                {
                    Log.Warning("Attempted to extract token from " + fileStoreView.Url + " results in empty token.");
                    continue;
                }

                fileStoreView.Token = token;
                string updatedFileData = JsonSerializer.Serialize(fileStoreView, JsonSerializerUtilities.DefaultOptions);

                // Doubling quotes keeps the path and JSON inside their SQL string literals; the id
                // is an int and is inserted bare.
                string query = string.Format(updateFileDataQuery, jsonPath.Replace("'", "''"), updatedFileData.Replace("'", "''"), id);
                migrationBuilder.Sql(query);
                Log.Debug($"Updated {id}.");
            };
        } 
        catch (Exception e)
        {
            // Any failure is logged and swallowed, so the migration still completes, and updates
            // queued before the failure still run.
            Log.Error(e, "Error updating file token");
        }
    }
    
    /// <summary>
    /// Added tokens are not removed when the migration is reverted.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
