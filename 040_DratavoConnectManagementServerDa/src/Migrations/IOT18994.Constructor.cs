/*
 * Gives the partial Entity Framework Core migration class IOT18994 a public parameterless
 * constructor with an empty body.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.Connect.ManagementServer.DataStructures;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT18994 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Does no setup of its own, so only the implicit base Migration constructor runs.
        /// </summary>
        public IOT18994()
        {
        }
    }
}
