using System;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Tests;

/// <summary>
/// The program's own context over an SQLite memory database that holds only the tables of the
/// named entities (the rest of the model is written for SQL Server). Foreign keys are not
/// enforced, so rows need no parent rows in tables left out.
/// </summary>
internal static class SqliteTables
{
    public static ApplicationDbContext Create(params Type[] entities)
    {
        var connection = new SqliteConnection("DataSource=:memory:;Foreign Keys=False");
        connection.Open();
        var context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(connection, true, null).Options, false);
        var script = context.Database.GenerateCreateScript().Split(';');
        foreach (var entity in entities)
        {
            var table = context.Model.FindEntityType(entity)!.GetTableName();
            context.Database.ExecuteSqlRaw(script.Single(c => c.Trim().StartsWith($"CREATE TABLE \"{table}\"")).Replace("(max)", ""));
        }

        return context;
    }
}
