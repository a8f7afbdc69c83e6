using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT23014 : Migration
    {
    }
}
