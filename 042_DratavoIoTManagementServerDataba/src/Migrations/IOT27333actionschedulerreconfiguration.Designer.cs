using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250908180740_IOT-27333-action-scheduler-reconfiguration")]
    public partial class IOT27333actionschedulerreconfiguration : Migration
    {
    }
}
