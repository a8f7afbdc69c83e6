using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT23147workflowqueue : Migration
    {
    }
}
