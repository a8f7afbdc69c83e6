#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT22134 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
