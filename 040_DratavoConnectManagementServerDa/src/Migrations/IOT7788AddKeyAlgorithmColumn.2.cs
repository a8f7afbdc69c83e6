using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251217143856_IOT-7788AddKeyAlgorithmColumn")]
    public partial class IOT7788AddKeyAlgorithmColumn : Migration
    {

    }
}
