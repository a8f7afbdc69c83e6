/*
 * Supplies part of the IOT26228 Entity Framework Core migration: a public parameterless
 * constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT26228 : Migration
    {
        /// <summary>
        /// Does nothing beyond the implicit Migration base constructor call.
        /// </summary>
        public IOT26228()
        {
        }
    }
}
