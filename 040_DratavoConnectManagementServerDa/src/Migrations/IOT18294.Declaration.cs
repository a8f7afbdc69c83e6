using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT18294 : Migration
    {
    }
}
