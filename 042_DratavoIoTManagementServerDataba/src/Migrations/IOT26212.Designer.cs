using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

#pragma warning restore
public partial class IOT26212 : Migration { }
