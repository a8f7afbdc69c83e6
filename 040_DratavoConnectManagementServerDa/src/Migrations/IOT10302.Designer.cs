#pragma warning disable 1591

using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT10302 : Migration
    {
    }
}

#pragma warning restore 1591
