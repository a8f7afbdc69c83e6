#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using global::System;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260622012534_IOT-15318-ipaddr-sorting-fix")]
    public partial class IOT15318ipaddrsortingfix : Migration
    {
    }
}
