using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

/// <inheritdoc />
public partial class IOT23147workflowqueue : Migration
{
}
