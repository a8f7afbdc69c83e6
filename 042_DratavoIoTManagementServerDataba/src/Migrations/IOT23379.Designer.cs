#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT23379 : Migration
    {
    }

}
