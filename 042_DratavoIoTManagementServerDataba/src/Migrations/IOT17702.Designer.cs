using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT17702 : Migration
    {
    }
}
