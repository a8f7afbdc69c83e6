/*
 * Gives this Entity Framework Core migration class a public parameterless constructor whose empty
 * body adds no setup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT21409aggregatable : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Kept public and parameterless so Entity Framework Core can create the migration itself.
        /// </summary>
        public IOT21409aggregatable()
        {
        }
    }
}
