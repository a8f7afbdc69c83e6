/*
 * Registers an Entity Framework Core migration for ApplicationDbContext under its migration
 * identifier, with a static Serilog logger.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Serilog;

    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250408134549_IOT-22497")]
    public partial class IOT22497: Migration
    {

        /// <summary>
        /// Created once per type, so every log event carries this migration class as its source
        /// context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<IOT22497>();
    }
}
