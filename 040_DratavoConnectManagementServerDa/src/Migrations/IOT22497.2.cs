/*
 * Declares an Entity Framework Core migration with a shared Serilog logger and a parameterless
 * constructor that does nothing.
 */
#region Using Directives

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;

#endregion Using Directives

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT22497 : Migration
    {
        /// <summary>
        /// All instances share this one logger, and each event it writes carries this migration
        /// type as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<IOT22497>();

        /// <inheritdoc />
        public IOT22497()
        {

        }
    }
}
