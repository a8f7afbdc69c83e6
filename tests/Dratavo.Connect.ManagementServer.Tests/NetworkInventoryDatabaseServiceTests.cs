/*
 * Checks that an inventory report's statistics count as new only devices first found during the
 * report's last search. SQLite cannot compare DateTimeOffset values as stored by default, so the
 * test builds its own context like SqliteTables does, but with a model customizer that converts
 * every DateTimeOffset property to a number. Four devices are placed around a previous and a last
 * search window, and exactly one must count as new.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class NetworkInventoryDatabaseServiceTests
{
    /// <summary>
    /// SQLite cannot compare DateTimeOffset values as stored by default, so the program's model
    /// stores them as numbers here (SQL Server compares them natively).
    /// </summary>
    private sealed class DateTimeOffsetAsBinary(ModelCustomizerDependencies dependencies) : RelationalModelCustomizer(dependencies)
    {
        /// <summary>
        /// The base customization runs first, so the conversion is applied on top of the program's
        /// own model configuration.
        /// </summary>
        public override void Customize(ModelBuilder modelBuilder, DbContext context)
        {
            base.Customize(modelBuilder, context);
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties())
                         .Where(p => p.ClrType == typeof(DateTimeOffset) || p.ClrType == typeof(DateTimeOffset?)))
            {
                // Each value is stored as a long, so time comparisons in SQL become plain number
                // comparisons.
                property.SetValueConverter(new DateTimeOffsetToBinaryConverter());
            }
        }
    }

    /// <summary>
    /// As <see cref="SqliteTables.Create"/>, with DateTimeOffset values stored as numbers.
    /// </summary>
    private static ApplicationDbContext CreateTables(params Type[] entities)
    {
        // Foreign keys are off so rows need no parent rows, and the memory database lives as long
        // as this connection, which the context is given ownership of.
        var connection = new SqliteConnection("DataSource=:memory:;Foreign Keys=False");
        connection.Open();
        var options = new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(connection, true, null)
            .ReplaceService<IModelCustomizer, DateTimeOffsetAsBinary>().Options;
        var context = new ApplicationDbContext(options, false);
        // The whole model's create script is split into statements so that each named entity's
        // CREATE TABLE can be picked out.
        var script = context.Database.GenerateCreateScript().Split(';');
        foreach (var entity in entities)
        {
            var table = context.Model.FindEntityType(entity)!.GetTableName();
            // Single throws unless exactly one statement creates the table; removing "(max)"
            // leaves column types SQLite accepts.
            context.Database.ExecuteSqlRaw(script.Single(c => c.Trim().StartsWith($"CREATE TABLE \"{table}\"")).Replace("(max)", ""));
        }

        return context;
    }

    [Fact]
    public async Task NewDevicesOfAReportAreThoseFirstFoundInItsLastSearch()
    {
        using var context = CreateTables(typeof(InventoryReport), typeof(InventoryReportDevice), typeof(InventoryDevice));
        // All times fall on one day in UTC; only hour and minute vary.
        var at = (int hour, int minute) => new DateTimeOffset(2024, 5, 6, hour, minute, 0, TimeSpan.Zero);
        // Previous search ran 10:00 to 10:10 and the last search 11:00 to 11:10.
        context.InventoryReports.Add(new InventoryReport
        {
            Id = 1,
            Name = "Office",
            PreviousSearchStartedAt = at(10, 0),
            PreviousSearchFinishedAt = at(10, 10),
            LastSearchStartedAt = at(11, 0),
            LastSearchFinishedAt = at(11, 10),
        });
        // Two devices were found in the previous search only, one in both searches and one for
        // the first time in the last search.
        context.InventoryReportDevices.AddRange(
            new InventoryReportDevice { Id = 1, InventoryReportId = 1, InventoryDeviceId = 1, FirstTimeAtThisIP = at(10, 5), LastTimeAtThisReport = at(10, 5) },
            new InventoryReportDevice { Id = 2, InventoryReportId = 1, InventoryDeviceId = 2, FirstTimeAtThisIP = at(10, 5), LastTimeAtThisReport = at(10, 6) },
            new InventoryReportDevice { Id = 3, InventoryReportId = 1, InventoryDeviceId = 3, FirstTimeAtThisIP = at(10, 5), LastTimeAtThisReport = at(11, 5) },
            new InventoryReportDevice { Id = 4, InventoryReportId = 1, InventoryDeviceId = 4, FirstTimeAtThisIP = at(11, 5), LastTimeAtThisReport = at(11, 5) });
        context.SaveChanges();

        var statistics = await new NetworkInventoryDatabaseService().GetInventoryStatisticsAsync(context, 1);

        // Only device 4 was first found at 11:05, inside the last search; device 3 also appears in
        // the last search but was first found at 10:05, so the count is 1.
        Assert.Equal(1, statistics.NewDevicesCount);
    }
}
