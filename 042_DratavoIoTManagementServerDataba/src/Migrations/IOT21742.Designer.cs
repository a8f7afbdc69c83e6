using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;

#region Usings

#nullable disable

#endregion

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT21742 : Migration
    {
    }
}
