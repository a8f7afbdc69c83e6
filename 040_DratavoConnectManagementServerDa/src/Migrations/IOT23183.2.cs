using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using Dratavo.Connect.ManagementServer.WebEntities.Enums;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250501145925_IOT-23183")]
    public partial class IOT23183 : Migration
    {
    }
}
