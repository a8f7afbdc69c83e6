/*
 * Declares an Entity Framework Core migration for ApplicationDbContext, whose attribute id EF Core
 * uses to order and record applied migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231108154638_IOT-18090")]
    public partial class IOT18090 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// A parameterless constructor that does nothing, so EF Core can instantiate the migration
        /// by reflection.
        /// </summary>
        public IOT18090()
        {
        }
    }
}
