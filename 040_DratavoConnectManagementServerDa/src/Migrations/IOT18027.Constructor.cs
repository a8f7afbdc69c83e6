/*
 * Declares an explicit public parameterless constructor for the EF Core migration class IOT18027.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT18027 : Migration
    {
        /// <summary>
        /// The empty body leaves all setup to the base Migration constructor.
        /// </summary>
        public IOT18027()
        {
        }
    }
}
