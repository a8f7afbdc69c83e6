/*
 * Declares an Entity Framework Core migration bound to ApplicationDbContext under a fixed
 * migration ID, and gives it a class-wide Serilog logger.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;
using Dratavo.IoT.ManagementServer.Database.Extensions;
using Dratavo.IoT.ManagementServer.Database.Providers;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240214000000_IOT-24037-hotfix")]
public partial class IOT24037Hotfix : Migration
{
    /// <summary>
    /// ForContext tags each event with this class as its source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<IOT24037Hotfix>();
}
