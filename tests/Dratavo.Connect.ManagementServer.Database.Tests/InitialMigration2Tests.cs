using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Database.Tests;

public class InitialMigration2Tests
{
    [Fact]
    public void ScriptStaysInTheDatabaseOfTheConnection()
    {
        // The database name is a setting (msDbName); no SQL Server is needed to script the migration.
        using var context = new DbContextFactory("Server=127.0.0.1,1;Database=Ms;User Id=u;Password=p;TrustServerCertificate=true", true)
            .CreateNewApplicationDbContext();

        var script = context.GetService<IMigrator>().GenerateScript(toMigration: "20230705185534_InitialMigration2");

        Assert.Contains("CREATE TYPE [dbo].[DeviceStateValuesType]", script);
        Assert.DoesNotMatch(new Regex(@"^\s*USE\s", RegexOptions.Multiline | RegexOptions.IgnoreCase), script);
    }
}
