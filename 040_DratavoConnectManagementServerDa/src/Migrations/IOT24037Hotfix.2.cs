/*
 * Declares an Entity Framework Core migration bound to ApplicationDbContext under a fixed
 * migration ID, with a Serilog logger for the class.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240214000000_IOT-24037-hotfix")]
public partial class IOT24037Hotfix : Migration
{
    /// <summary>
    /// Static, so every instance shares one logger whose events carry this migration type as their
    /// source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<IOT24037Hotfix>();
}
