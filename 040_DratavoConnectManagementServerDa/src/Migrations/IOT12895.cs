#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240807194607_IOT-12895")]
    // ReSharper disable once PartialTypeWithSinglePart
    public partial class IOT12895 : Migration
    {
    }
}
