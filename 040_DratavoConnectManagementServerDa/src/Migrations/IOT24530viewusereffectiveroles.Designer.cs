#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT24530viewusereffectiveroles : Migration
    {
    }
}
