using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Microsoft.Data.Sqlite;
using SqExpress.SqlExport;
using SqExpress.Syntax;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class CteTypeRelationTests
{
    [Fact]
    public void ClosureRowsCarryTheDistanceToEachAncestor()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        // The closure statements are written for SQL Server: its tables live in schema dbo.
        Execute(connection, "ATTACH DATABASE ':memory:' AS dbo");
        Execute(connection, "CREATE TABLE dbo.DeviceTypes (Id INTEGER PRIMARY KEY, ParentId INTEGER NULL)");
        Execute(connection, "CREATE TABLE dbo.DeviceTypeClosure (Id INTEGER, ParentId INTEGER, Depth INTEGER)");
        // Chain 3 -> 2 -> 1.
        Execute(connection, "INSERT INTO dbo.DeviceTypes (Id, ParentId) VALUES (1, NULL), (2, 1), (3, 2)");

        // The rebuild's insert as the exporter writes it; SQLite spells T-SQL's ISNULL as IFNULL.
        // The statement before it empties the table (in a DELETE form SQLite lacks); it starts
        // empty here.
        var insert = DeviceDataQueryBuilder.GetDeviceTypeClosureUpdateQueries().Skip(1).Single();
        Execute(connection, TSqlExporter.Default.ToSql((Expr)insert).Replace("ISNULL(", "IFNULL("));

        var rows = new HashSet<(long, long, long)>();
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT Id, ParentId, Depth FROM dbo.DeviceTypeClosure WHERE Id = 3 AND ParentId <> 0";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                rows.Add((reader.GetInt64(0), reader.GetInt64(1), reader.GetInt64(2)));
            }
        }

        Assert.Equal(new HashSet<(long, long, long)> { (3, 3, 0), (3, 2, 1), (3, 1, 2) }, rows);
    }

    private static void Execute(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
