#pragma warning disable 1591
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(global::Dratavo.IoT.ManagementServer.Database.ApplicationDbContext))]
    [Migration("20240408142536_IOT-9843")]
    public partial class IOT9843: Migration
    {
    }
}
#pragma warning restore 1591
