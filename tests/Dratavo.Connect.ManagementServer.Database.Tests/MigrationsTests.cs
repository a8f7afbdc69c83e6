using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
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
        // Bodies joined from split files: X.cs holds the id, X.2.cs the Up.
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
}
