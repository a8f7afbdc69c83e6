using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Database.Tests;

public class IOT12410Tests
{
    private const string MigrationId = "20240819211511_IOT-12410";

    [Fact]
    public void RevertingRecreatesTheDevicesUpdateDataTypeWithoutTheFlag()
    {
        // No SQL Server is needed: the script is generated from the compiled migrations.
        using var context = new DbContextFactory("Server=127.0.0.1,1;Database=none;User Id=u;Password=p;TrustServerCertificate=true", true)
            .CreateNewApplicationDbContext();
        var ids = context.Database.GetMigrations().ToList();
        var previousId = ids[ids.IndexOf(MigrationId) - 1];

        var script = context.GetService<IMigrator>().GenerateScript(MigrationId, previousId);

        // The type is recreated as it was before the flag, which callers of that version fill.
        Assert.Contains("CREATE TYPE [dbo].[DevicesUpdateDataType]", script);
        Assert.Contains("[ComplianceStatus] [int] NOT NULL", script);
        Assert.DoesNotContain("[NewFirmwareAvailable] [bit]", script);
    }
}
