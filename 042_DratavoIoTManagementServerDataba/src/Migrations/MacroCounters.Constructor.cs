/*
 * Gives the partial Entity Framework Core migration class MacroCounters an explicit public
 * parameterless constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.WebEntities;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class MacroCounters : Migration
    {
        /// <summary>
        /// Has an empty body, so constructing the migration runs only the implicit parameterless
        /// base Migration constructor.
        /// </summary>
        public MacroCounters()
        {
        }
    }
}
