using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Database.Enums;
using Dratavo.IoT.ManagementServer.Database.Types;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class InitialMigration : Migration { }
}
