using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dratavo.Connect.ManagementServer.Database.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Database.Tests;

public class MigrationsTests
{
    [Fact]
    public void ApplicationDbContextDiscoversTheMigrationsInIdOrder()
    {
        // No SQL Server is needed: the list comes from the compiled [Migration] attributes.
        using var context = new DbContextFactory("Server=127.0.0.1,1;Database=none;User Id=u;Password=p;TrustServerCertificate=true", true)
            .CreateNewApplicationDbContext();

        var ids = context.Database.GetMigrations().ToList();

        Assert.Equal(ids.OrderBy(id => id, StringComparer.Ordinal), ids);
        Assert.Equal(ids.Count, ids.Distinct().Count());
        // Bodies joined from split files: X.cs holds the id, X.UpDown.cs the Up.
        Assert.Contains("20231108154638_IOT-18090", ids);
        // The built version of IOT-23379 (the ApplicationConfigs row).
        Assert.Contains("20250303143740_IOT-23379", ids);
        // Joined from 042: the only migrations creating the SavedReportQueryTo*Ids and DeviceToApiDeviceIds
        // tables that the model maps.
        Assert.Contains("20240527194004_IOT-18700_1", ids);
        Assert.Contains("20250826151228_IOT-26003", ids);
        // Baselines seeded by the migrator for databases converted from release 2.5.
        Assert.Contains("20230705185534_InitialMigration2", ids);
        Assert.Contains("20230712221122_InitialMigration3", ids);
    }

    // The SQL that Migrate() runs for the migrations after fromMigration up to toMigration
    // (downwards when toMigration is the older one); no SQL Server is needed to build it.
    private static string Script(string fromMigration, string toMigration)
    {
        using var context = new DbContextFactory("Server=127.0.0.1,1;Database=none;User Id=u;Password=p;TrustServerCertificate=true", true)
            .CreateNewApplicationDbContext();
        return context.GetService<IMigrator>().GenerateScript(fromMigration, toMigration);
    }

    [Fact]
    public void IOT19338CopiesEachTemplatesOwnAuthorityName()
    {
        var script = Script("20240214001739_IOT-19071", "20240214212702_IOT-19338");

        // The UPDATE must target the joined alias; naming the table again adds an unjoined
        // instance, and every template gets one arbitrary authority name.
        Assert.Contains("UPDATE ct SET ct.CaAuthorityName = cat.Name", script);
    }

    [Fact]
    public void IOT19398CreatesTheRuleViewsInTheConnectedDatabase()
    {
        var up = Script("20240826151346_IOT-12895-3", "20240827150852_IOT-19398");
        var down = Script("20240827150852_IOT-19398", "20240826151346_IOT-12895-3");

        Assert.Contains("CREATE VIEW [dbo].[ViewRuleGroupIds]", up);
        Assert.DoesNotContain("USE [", up);
        Assert.DoesNotContain("USE [", down);
    }

    [Fact]
    public void IOT18716DownRedefinesTheCertificatesViewBeforeDroppingDeleteOnDeploy()
    {
        var down = Script("20240524004534_IOT-18716", "20240510161354_IOT-20357");

        var view = down.IndexOf("CREATE OR ALTER VIEW DeviceCertificatesView", StringComparison.Ordinal);
        var drop = down.IndexOf("DROP COLUMN [DeleteOnDeploy]", StringComparison.Ordinal);
        Assert.True(view >= 0 && drop > view, down);
        Assert.DoesNotContain("DeleteOnDeploy", down.Substring(view, drop - view).Split("FROM [CertificateHistories]")[0]);
    }

    [Fact]
    public void InitialMigration2ScriptStaysInTheDatabaseOfTheConnection()
    {
        var script = Script(null, "20230705185534_InitialMigration2");

        // The database name is a setting (msDbName); no batch may switch to a fixed one.
        Assert.Contains("CREATE TYPE [dbo].[DeviceStateValuesType]", script);
        Assert.DoesNotMatch(new Regex(@"^\s*USE\s", RegexOptions.Multiline | RegexOptions.IgnoreCase), script);
    }

    [Fact]
    public void RevertingIOT12410RecreatesTheDevicesUpdateDataTypeWithoutTheFlag()
    {
        var script = Script("20240819211511_IOT-12410", "20240819161100_IOT-12895-2");

        // The type is recreated as it was before the flag, which callers of that version fill.
        Assert.Contains("CREATE TYPE [dbo].[DevicesUpdateDataType]", script);
        Assert.Contains("[ComplianceStatus] [int] NOT NULL", script);
        Assert.DoesNotContain("[NewFirmwareAvailable] [bit]", script);
    }

    [Fact]
    public void EveryIOT21409schemaIndexNamesColumnsOfTheTableItIsCreatedOn()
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
