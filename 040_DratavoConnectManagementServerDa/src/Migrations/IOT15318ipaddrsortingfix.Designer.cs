#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using global::System;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class IOT15318ipaddrsortingfix : Migration
    {
    }
}
