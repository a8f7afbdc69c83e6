using System.Linq;
using Dratavo.Connect.ManagementServer.Database.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Database.Tests;

public class IOT21409schemaTests
{
    [Fact]
    public void EveryIndexNamesColumnsOfTheTableItIsCreatedOn()
    {
        // SQL Server rejects CREATE INDEX on a column its table lacks, and the migration aborts.
        var operations = new IOT21409schema().UpOperations;
        var columns = operations.OfType<CreateTableOperation>()
            .ToDictionary(t => t.Name, t => t.Columns.Select(c => c.Name).ToHashSet());

        var missing = operations.OfType<CreateIndexOperation>()
            .SelectMany(i => i.Columns.Where(c => !columns[i.Table].Contains(c)).Select(c => $"{i.Table}.{c}"))
            .ToList();

        Assert.Empty(missing);
    }
}
