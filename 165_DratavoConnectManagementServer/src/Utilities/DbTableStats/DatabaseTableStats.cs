/*
 * Measures a table's size by running SQL Server's sp_spaceused against the table mapped to an
 * entity type and then parsing the "data" column of the result into gigabytes. TryCollectStats
 * fills a DataSet, and TryGetSize reads it. Both methods report failure by logging and returning
 * false rather than by throwing.
 */
using System.Data;
using System.Data.Common;
using System.Reflection;

using Microsoft.Data.SqlClient;

using Serilog;

using Dratavo.Connect.ManagementServer.Database;

using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Utilities.DbTableStats;

public class DatabaseTableStats : IDatabaseTableStats
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private readonly Type entityType;

    /// <summary>
    /// Set by TryCollectStats and read only by TryGetSize's log messages, so it stays null if
    /// TryGetSize is called first.
    /// </summary>
    private string? tableName;

    public DatabaseTableStats(Type entityType)
    {
        this.entityType = entityType;
    }

    public bool TryCollectStats(ApplicationDbContext context, out DataSet? stats)
    {
        var connection = DatabaseConnectionHelper.Connection(context.Database);

        var sqlCommand = new SqlCommand("sp_spaceused")
        {
            CommandType = CommandType.StoredProcedure,
            Connection = connection
        };

        tableName = context.GetTableName(entityType);
        sqlCommand.Parameters.AddWithValue("@objname", tableName);

        var dataAdapter = new SqlDataAdapter(sqlCommand);

        // Assigned before Fill runs, so the caller gets a DataSet even when the fill fails.
        stats = new DataSet();

        try
        {
            dataAdapter.Fill(stats);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Failed to get size for database table '{TableName}'.", tableName);
            return false;
        }

        return true;
    }

    public bool TryGetSize(DataSet? stats, out double sizeInGbs)
    {
        sizeInGbs = 0;

        // Needs a first table that has at least one row and a "data" column; without them there is
        // nothing to parse.
        if (stats?.Tables is null || stats.Tables.Count is 0
                                  || stats.Tables[0].Rows is null || stats.Tables[0].Rows.Count is 0
                                  || !stats.Tables[0].Columns.Contains("data"))
        {
            Log.Error("Invalid argument 'stats'.");
            return false;
        }

        // Expects a value such as "2048 KB": splitting on the space must give exactly a whole
        // number and a unit, otherwise the method fails.
        var pair = (stats.Tables[0].Rows[0]["data"] as string)?.Split(' ');
        if (pair is null || pair.Length is not 2 || !long.TryParse(pair[0], out var rawSize))
        {
            Log.Error("Failed to extract size from stats for database table '{TableName}'.", tableName);
            return false;
        }
        var unit = pair[1];

        // In order to merge with KPI optimized calculations, we keep it consistent to 1 GB = 1073741824 bytes
        switch (unit)
        {
            case "B":
                sizeInGbs = rawSize / 1073741824D;
                return true;
            // For example, "2048 KB" gives 2048 / 1048576 ≈ 0.00195 GB.
            case "KB":
                sizeInGbs = rawSize / 1048576D;
                return true;
            case "MB":
                sizeInGbs = rawSize / 1024D;
                return true;
            case "GB":
                sizeInGbs = rawSize;
                return true;
        }

        // Any other unit returns false with sizeInGbs left at 0 and nothing logged.
        return false;
    }
}
